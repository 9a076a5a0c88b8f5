/*
 * Holds one axis's parameters together with previously measured adjustment values, and moves them
 * to and from a JSON file. LoadFile deserializes a fresh BackupAxisFile and copies its three
 * members onto the current instance. SaveFile writes the current instance out. Both log any
 * exception through log4net and report it only as a false return, so callers must check the
 * result.
 */
using MotorSupport.Param;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace MotorSupport.Param
{
    /// <summary>
    /// Members are written in their Order values, so Version, AxisParam and Adjustment keep that
    /// sequence in the JSON; LoadFile does not check Version.
    /// </summary>
    [DataContract()]
    public class BackupAxisFile
    {
        /// <summary>
        ///     ファイルバージョン
        /// </summary>
        /// <remarks>
        ///     ファイル、クラスの設計が変更されるたびにバージョンを上げる
        /// </remarks>
        [DataMember(Order = 0)]
        public int Version { get; set; } = 0;

        /// <summary>
        ///     軸の衝突検出パラメータ
        /// </summary>
        [DataMember(Order = 1)]
        public ProjectAxisParam AxisParam { get; set; }

        /// <summary>
        ///     事前に実施した調整結果
        /// </summary>
        [DataMember(Order = 2)]
        public BackupAxisAdjustment Adjustment { get; set; }

        #region ファイル制御
        /// <summary>
        /// ファイル読み込み
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool LoadFile(string fileName)
        {
            // ReadObject builds a new object rather than filling this one, so its members are
            // copied over. If the stream deserializes to null, the NullReferenceException on the
            // first copy lands in the catch and the method returns false.
            try
            {
                using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    var ser = new DataContractJsonSerializer(typeof(BackupAxisFile));
                    var loaded = ser.ReadObject(fs) as BackupAxisFile;
                    this.Version = loaded.Version;
                    this.AxisParam = loaded.AxisParam;
                    this.Adjustment = loaded.Adjustment;
                }
            }
            catch (Exception ex)
            {
                var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                log.Error(ex.Message);
                log.Error(ex.StackTrace);

                return false;
            }

            return true;
        }

        /// <summary>
        ///     ファイルへの書き込み
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool SaveFile(string fileName)
        {
            try
            {
                // FileMode.Create replaces any existing file at the path, so the previous contents
                // are gone as soon as the stream opens.
                using (var fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                {
                    var ser = new DataContractJsonSerializer(typeof(BackupAxisFile));
                    ser.WriteObject(fs, this);
                }
            }
            catch (Exception ex)
            {
                var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                log.Error(ex.Message);
                log.Error(ex.StackTrace);

                return false;
            }

            return true;
        }
        #endregion
    }

    /// <summary>
    /// Adjustment results stored inside BackupAxisFile. Only the pole position is fractional; the
    /// three correction-signal values are whole numbers.
    /// </summary>
    [DataContract()]
    public class BackupAxisAdjustment
    {
        /// <summary>
        ///     極位置調整結果[deg]
        /// </summary>
        [DataMember(Order = 0)]
        public double PolePosition { get; set; }

        /// <summary>
        ///     補正信号位置[deg]
        /// </summary>
        [DataMember(Order = 1)]
        public int CorrectionSignalPhase { get; set; }

        /// <summary>
        ///     補正信号振幅（実算値）[%]
        /// </summary>
        [DataMember(Order = 2)]
        public int CorrectionSignalAmp { get; set; }

        /// <summary>
        ///     補正信号ゲイン（設定値：衝突検出レベル）[%]
        /// </summary>
        [DataMember(Order = 3)]
        public int CorrectionSignaGain { get; set; }

    }
}
