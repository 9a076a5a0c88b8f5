using MotorSupport.Param;
using CsvHelper.Configuration.Attributes;
using System.Collections.Generic;

namespace MotorSupport.Display
{
    /// <summary>
    /// Analysis settings for frequency response measurement, one instance per run; divideSets
    /// splits the sweep into frequency bands, each with its own sampling settings.
    /// </summary>
    public class FFTParamCSV
    {
        /// <summary>
        /// コメント
        /// </summary>
        public string Comment;

        /// <summary>
        /// 信号１
        /// </summary>
        public double Signal_1;

        /// <summary>
        /// 信号２
        /// </summary>
        public double Signal_2;

        /// <summary>
        /// 信号３
        /// </summary>
        public double Signal_3;

        /// <summary>
        /// 有効要因　期待値 2／３　、実行値 0.67程度
        /// </summary>
        public double ValidRatio;

        /// <summary>
        /// 窓関数
        /// </summary>
        public FFTParamWindow Window;

        /// <summary>
        /// 同時３点演算における、有効な点の下限比率（中点との差）
        /// </summary>
        public double EffectiveLowerRate;

        /// <summary>
        /// 同時３点演算における、有効な点の上限比率（中点との差）
        /// </summary>
        public double EffectiveHigherRate;

        /// <summary>
        /// 平均化回計算数
        /// </summary>
        public int AverageNum;

        /// <summary>
        /// 中心サンプル間数	
        /// </summary>
        public int CenterSampleNum;

        /// <summary>
        /// サンプル拡張		
        /// </summary>
        public int ExtendRate;

        /// <summary>
        /// debugフラグ
        /// </summary>
        public bool debug;

        /// <summary>
        /// 細分化情報
        /// </summary>
        public List<FFTParamDivideSet> divideSets;

        /// <summary>
        /// 配置形式
        /// </summary>
        public FFTWaveJoinType JoinType;
    }
}
