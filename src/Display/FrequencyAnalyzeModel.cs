/*
 * Measures and analyzes the frequency response of one motor axis using chirp excitation. FFTMain
 * loads FFT_PARAM.csv into an FFTParamCSV and chooses either a range of the CSV's frequency blocks
 * or a single computed block. For each block it runs AverageNum passes: write the chirp parameters
 * through CommManage, wait for the completion callback to fill the shared fFTsampleDatas, window,
 * zero-pad, run the FFT, then average the passes as complex values. Per-block spectra become gain
 * (dB) and phase (degrees) points, which CombineResult offsets, sorts and merges into the static
 * fFTResult. GetFreqResultData returns that list, and FreqAnalysisCalcPeak uses it to estimate a
 * peak frequency and gain from three points. The UI setters must run before FFTMain, and the Debug
 * key makes intermediate stages go to CSV files under the documents folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using System.IO;
using System.Xml.Serialization;
using System.Windows.Documents;
using CsvHelper;
using System.Globalization;
using System.Windows.Forms;


using MotorSupport.Comm;
using MotorSupport.Param;
using MotorSupport.Common;
using OxyPlot;
using log4net;
using System.Reflection;

using System.Collections;
using System.Threading;
using System.Windows.Controls;
using Microsoft.Win32;

using System.Threading.Tasks;
using System.Numerics;
using MathNet.Numerics.Integration;
using MathNet.Numerics.IntegralTransforms;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;

using System.Runtime.CompilerServices;

using MathNet.Numerics;
using static MotorSupport.Param.ParamManage;

namespace MotorSupport.Display
{
    // 周波数解析タブのModel層に当たるクラス
    internal class FrequencyAnalyzeModel
    {
        /// <summary>
        /// Base directory of the running application. FFTParamCSVRead appends
        /// FFT_param\FFT_PARAM.csv to it directly, so the parameter file must sit in an FFT_param
        /// folder next to the executable.
        /// </summary>
        private static readonly string _programPath = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string _paramFolder = "FFT_param";
        private static readonly string _paramFilename = "FFT_PARAM.csv";

        /// <summary>
        /// Axis number used for every parameter write and read, for the error check and for the
        /// motor-data lookup in CalcFft; it is 0 until SetAxisSelected is called.
        /// </summary>
        private int AxisSelected;
        private double MinFreq = 10;    // UIから得るデフォルト値を設定しておく
        private double MaxFreq = 1000;  // UIから得るデフォルト値を設定しておく
        private double ChirpAmplitude = 0.5; // UIから得るデフォルト値を設定しておく
        /// <summary>
        /// 0 selects the frequency-characteristic path (Signal_2 written to address 3, plus the
        /// motor-data gain scaling in CalcFft); any other value selects the path that writes
        /// Signal_3 and applies no scaling.
        /// </summary>
        private int MeasureSelected = 0;    // UIから得る初期値

        /// <summary>
        /// Lower and upper bounds that FreqAnalysisCalcPeak uses as the p1 and p2 frequencies and
        /// as the window in which FreqPeakAnalysisGetf3g3 searches for the maximum; both start at
        /// 0, so they must be set before a peak analysis.
        /// </summary>
        private double PeakMinFreq = 0;     // UIから得る初期値
        private double PeakMaxFreq = 0;     // UIから得る初期値

        /// <summary>
        /// Rebuilt from the CSV at the start of each FFTMain run and then read by most later
        /// stages: divide sets, averaging count, window, extend rate, join type and the debug flag.
        /// </summary>
        private FFTParamCSV fFTParamCSV = null;
        /// <summary>
        /// Shared mailbox between the measurement request and its completion callback.
        /// GetSamplingDatas replaces it, GetFreqSmaplesCallback fills Signal1, Signal2 and result
        /// and then sets finish, and WaitGetSamplingDatas polls finish.
        /// </summary>
        private static FFTsampleDatas fFTsampleDatas;
        /// <summary>
        /// Assigned only at the end of a successful FFTMain, so an aborted or cancelled run leaves
        /// the previous result in place; GetFreqResultData and FreqAnalysisCalcPeak both read it.
        /// </summary>
        private static List<FFTResultData> fFTResult=null;     // FFT解析結果

        private static readonly string MyDocPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
        /// <summary>
        /// Output folder for debug CSV dumps. FFTMain creates it, when the Debug key is present,
        /// before any dump is written.
        /// </summary>
        private static readonly string DebugOutPath = MyDocPath + @"\RMINT_Debug";

        // 共有のインスタンス
        private readonly MotorSupport.Comm.CommManage _commManage = MotorSupport.Comm.CommManage.GetInstance();

        /// <summary>
        /// Private, so the only instance is the static _instance, reached through GetInstance.
        /// </summary>
        private FrequencyAnalyzeModel()
        {
        }
        /// <summary>
        /// Returns the single shared instance, so all callers see the same settings, parameters and
        /// last result.
        /// </summary>
        public static FrequencyAnalyzeModel GetInstance()
        {
            return _instance;
        }

        // クラス唯一のインスタンスの参照を生成(唯一クラスフィールドの為に一度だけ呼ばれる)
        private static readonly FrequencyAnalyzeModel _instance = new FrequencyAnalyzeModel();

        /// <summary>
        /// MinFreq and MaxFreq are read when FFTMain runs. They choose the block range in
        /// FFTGetParamListStartEnd, decide in FFTCheckOneTimeExec whether one block is enough, and
        /// set the target midpoint in FFTCalcRangeOnetime.
        /// </summary>
        public double GetMinFreq()
        {
            return MinFreq;
        }
        public void SetMinFreq(double value)
        {
            MinFreq = value;
        }
        public double GetMaxFreq()
        {
            return MaxFreq;
        }
        public void SetMaxFreq(double value)
        {
            MaxFreq = value;
        }
        public double GetChirpAmplitude()
        {
            return ChirpAmplitude;
        }
        /// <summary>
        /// ChirpAmplitude is sent unchanged to address 10 with each measurement request in
        /// GetSamplingDatas.
        /// </summary>
        public void SetChirpAmplitude(double value)
        {
            ChirpAmplitude = value;
        }
        public int GetAxisSelected()
        {
            return AxisSelected;
        }

        /// <summary>
        /// AxisSelected is read again in GetFreqSmaplesCallback and CalcFft, so changing it while
        /// FFTMain is running mixes axes within one run.
        /// </summary>
        public void SetAxisSelected(int axis)
        {
            AxisSelected = axis;
        }

        public int GetMeasureSelected()
        {
            return MeasureSelected;
        }
        /// <summary>
        /// MeasureSelected is read on each pass, by GetSamplingDatas and by CalcFft.
        /// </summary>
        public void SetMeasureSelected(int measure)
        {
            MeasureSelected = measure;
        }

        public double GetPeakMaxFreq()
        {
            return PeakMaxFreq;
        }
        public void SetPeakMaxFreq(double value)
        {
            PeakMaxFreq = value;
        }
        public double GetPeakMinFreq()
        {
            return PeakMinFreq;
        }
        /// <summary>
        /// The peak bounds are read only by FreqAnalysisCalcPeak and its helpers; FFTMain does not
        /// use them.
        /// </summary>
        public void SetPeakMinFreq(double value)
        {
            PeakMinFreq = value;
        }

        /// <summary>
        /// Runs the whole measurement and returns the final status. If callback is given, it
        /// receives that same status once on every exit path. A failure sets status Error and a
        /// user cancellation sets Cancel; in both cases fFTResult keeps its previous value.
        /// </summary>
        public async Task<FreqAnalyzeStatus> FFTMain(Action<FreqAnalyzeStatus> callback, System.Threading.CancellationToken cancelToken)
        {
            // This local instance is used only for the error check below. Requests go through the
            // _commManage field, which is also obtained from CommManage.GetInstance.
            CommManage commManage = MotorSupport.Comm.CommManage.GetInstance();
            AlermManage alermManage = AlermManage.GetInstance();
            FreqAnalyzeStatus status = new FreqAnalyzeStatus();
            // result stays Success throughout and is only copied into the Cancel and Finish
            // statuses.
            CommManage_Result result = CommManage_Result.Success;

            // FFT_PARAM.csvファイルから必要パラメータ類を読み出し
            if (FFTParamCSVRead() == false)
            {
                // FFT_PARAM.csvの読み込み失敗
                ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                logger.Error("CSVファイルの読み込みに失敗したためFFT解析を停止します。");
                // A CSV failure is reported as ErrorCommunication, the same code used for
                // communication errors, so only the log entry tells the two apart.
                status.status = FreqAnalyzeStatusType.Error;
                status.result = CommManage_Result.ErrorCommunication;
                callback?.Invoke(status);
                return status;
            }
            // 分割リストから該当の分割区間をリストチェック。
            int start;
            int end;
            // A false return means no divide set overlaps the requested range after scaling by
            // Kend and Kstr.
            if (FFTGetParamListStartEnd(out start, out end) == false)
            {
                ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                logger.Error("パラメータリスト中から該当する周波数を検索できませんでした。");
                status.status = FreqAnalyzeStatusType.Error;
                status.result = CommManage_Result.ErrorCommunication;
                callback?.Invoke(status);
                return status;
            }
            // current walks the divide-set indices from start to end, one block per pass of the
            // do-while loop.
            int current = start;
            // 周波数範囲を１度で実行出来る場合はこの段階で１回のみ実行にする
            FFTParamDivideSet OneTimeExe = FFTCheckOneTimeExec();

            // Debug用CSV出力用のフォルダを使える状態にしておく
            if (fFTParamCSV.debug == true)
            {
                // The folder is created only in debug mode. Each DebugDump_* call below writes
                // into it, and without it those writes would fail and only be logged.
                if (!Directory.Exists(DebugOutPath))
                {
                    //フォルダがない時は、フォルダを作成する
                    Directory.CreateDirectory(DebugOutPath);
                }
            }

            // 周波数ブロックループ
            List<FFTDatas> fFTCalcResult = new List<FFTDatas>();
            // The do-while runs at least one block, which the single-run case relies on; the loop
            // condition then stops after one pass whenever OneTimeExe is set.
            do
            {
                List<FFTDatas> FFTSetResult = new List<FFTDatas>();
                FFTParamDivideSet currentSet;
                if (OneTimeExe != null)
                {
                    currentSet = OneTimeExe;
                }
                else
                {
                    // CSV blocks are addressed by position, with current running from start to end
                    // inclusive.
                    currentSet = fFTParamCSV.divideSets[current];
                }
                // Each block is measured AverageNum times. GetSamplingDatas multiplies the
                // phase-offset step by avgCount, so each pass starts at a different phase.
                for (int avgCount = 0; avgCount < fFTParamCSV.AverageNum; avgCount++)
                {
                    // 指定したモードで周波数サンプル測定実行要求
                    // 完了したら fFTsampleDatasに情報が格納される。
                    status = GetSamplingDatas(currentSet, avgCount);
                    // サンプル実行要求してエラーが起きたら、終了する。
                    if (status.status == FreqAnalyzeStatusType.Error)
                    {
                        callback?.Invoke(status);
                        return status;
                    }
                    // サンプル測定完了またはタイムアウトまで待ち受ける。
                    bool finish = await WaitGetSamplingDatas();
                    // タイムアウトなら終了
                    if (finish==false)
                    {
                        // A timeout in the polling wait is reported as status Error with result
                        // Cancel. A user cancellation, handled further down, uses status Cancel
                        // instead.
                        status.status = FreqAnalyzeStatusType.Error;
                        status.result = CommManage_Result.Cancel;
                        callback?.Invoke(status);
                        return status;
                    }
                    // サンプル取得結果がエラーなら終了
                    if (fFTsampleDatas.result != CommManage_Result.Success)
                    {
                        status.status = FreqAnalyzeStatusType.Error;
                        status.result = fFTsampleDatas.result;
                        callback?.Invoke(status);
                        return status;
                    }
                    // エラーの存在をチェック。
                    if (commManage.CheckErrorInfo(AxisSelected, out int x, out string msg))
                    {
                        // CheckErrorInfo is consulted after each pass even when sampling
                        // succeeded. Its code and message outputs are discarded, and a true return
                        // aborts the run.
                        status.result = CommManage_Result.ErrorCommunication;
                        status.status = FreqAnalyzeStatusType.Error;
                        callback?.Invoke(status);
                        return status;
                    }
                    // デバッグ用
                    if (fFTParamCSV.debug)
                    {
                        DebugDump_wave(currentSet, avgCount);
                    }

                    // サンプルデータに対して窓関数を適用して値を取得する。
                    FFTsampleCalcDatas afterWindow = CalcWindowFunction(OneTimeExe);
                    if (fFTParamCSV.debug)
                    {
                        DebugDump_FFTsampleCalcDatas("AfterWindowCalc", afterWindow, currentSet, avgCount);
                    }

                    // サンプルデータを指定分拡張する。
                    FFTsampleCalcDatas afterExtend = CalcWaveExtend(afterWindow);
                    if (fFTParamCSV.debug)
                    {
                        DebugDump_FFTsampleCalcDatas("AfterExtendPoint", afterExtend, currentSet, avgCount);
                    }

                    // サンプルデータに対してFFTを実行する。
                    FFTDatas fftData = CalcFft(afterExtend);
                    // The complex spectrum of each pass is kept, not its gain and phase, because
                    // CalcAverage averages complex bins.
                    FFTSetResult.Add(fftData);
                    if (fFTParamCSV.debug)
                    {
                        DebugDump_FFTDatas("CalcFFT", fftData, currentSet, avgCount);
                    }

                    // 途中でキャンセルされていたら破棄して終了
                    if (cancelToken.IsCancellationRequested)
                    {
                        // Cancellation is only noticed after a pass has been measured and
                        // transformed, so a cancel request can wait up to one full sampling cycle;
                        // results gathered so far are discarded.
                        status.status = FreqAnalyzeStatusType.Cancel;
                        status.result = result;
                        callback?.Invoke(status);
                        return status;
                    }
                }

                // 測定平均化を行って、１周波数ブロック分のFFT結果を生成する。
                FFTDatas fFTOnetimeResult = CalcAverage(FFTSetResult);
                // fFTCalcResult holds one averaged spectrum per block in block order, with index 0
                // belonging to divide set start. CombineResult relies on that alignment.
                fFTCalcResult.Add(fFTOnetimeResult);
                if (fFTParamCSV.debug)
                {
                    DebugDump_FFTDatas("AfterAveraged", fFTOnetimeResult, currentSet, -1);
                }
                current++;
            } while (OneTimeExe == null && current <= end);

            // Multi-block runs are stitched together. A single run skips joining, because there is
            // only one spectrum and its block is OneTimeExe itself.
            if (OneTimeExe == null)
            {
                // 周波数ブロック分のFFT結果データをすべて周波数順に結合する。
                fFTResult = CombineResult(fFTCalcResult, start, end);
                // The stitched curve is dumped only in the multi-block case.
                if (fFTParamCSV.debug)
                {
                    DebugDump_FFTResultDatas("FinalResult", fFTResult);
                }
            }
            else
            {
                // 1回で計算がおわるとき。周波数ブロックは使用しない。
                fFTResult = CalcGainPhase(fFTCalcResult[0], OneTimeExe, 0);
            }
            // Only this path reports Finish, and it does so after fFTResult has been replaced.
            status.status = FreqAnalyzeStatusType.Finish;
            status.result = result;
            callback?.Invoke(status);
            return status;
        }

        // 途中でのキャンセル要求
        public void FFTCancel(CancellationTokenSource cancelTokenSource)
        {
            // Only signals the token. FFTMain notices it at the end of the current averaging pass,
            // so this returns before the run actually stops.
            cancelTokenSource.Cancel();
        }

        // FFT結果を直接返す
        public List<FFTResultData> GetFreqResultData()
        {
            // Returns the shared list itself, not a copy; it is null until the first successful
            // FFTMain.
            return fFTResult;
        }


        // FFT_ParamフォルダからCSVファイルを読み出す。
        // 周波数分割パラメータを生成する
        private bool FFTParamCSVRead()
        {
            // A new object is built on each read, so values from an earlier CSV do not carry over.
            // Keys missing from the file keep FFTParamCSV's own defaults, apart from the two set
            // here.
            fFTParamCSV = new FFTParamCSV();
            fFTParamCSV.JoinType = FFTWaveJoinType.None;
            fFTParamCSV.debug = false;

            // ファイルは直下のFFT_paramに置いておくことにした。
            string file = _programPath + _paramFolder + "\\" + _paramFilename;
            // A parse failure, such as Double.Parse on a non-numeric cell, throws into the general
            // catch below, which logs it and returns false.
            try
            {
                // StreamReaderの生成
                using (StreamReader sr = new StreamReader(file, Encoding.GetEncoding("SHIFT_JIS")))
                {

                    // CsvReaderの生成
                    using (CsvReader cr = new CsvReader(sr, CultureInfo.GetCultureInfo("ja-JP")))
                    {
                        bool DivideSetDefine = false;
                        // HasHeaderRecord must be false so the first CSV row is read as data
                        // rather than consumed as column names.
                        cr.Configuration.HasHeaderRecord = false;
                        fFTParamCSV.debug = false;

                        // 1行ずつ読み込む
                        while (cr.Read())
                        {
                            // データの取得
                            // Field1やField2などのキー名で取得される
                            // Field1, 1列目(A列)
                            // Field2, 2列目(B列)
                            // Field3, 3列目(C列)

                            IDictionary<string, object> record = cr.GetRecord<object>() as IDictionary<string, object>;
                            // Rows are dispatched on the text in the first column. A row whose key
                            // matches nothing is ignored until the frequency-table header has been
                            // seen.
                            if ((string)record["Field1"] == "コメント")
                            {
                                fFTParamCSV.Comment = (string)record["Field2"];
                            }
                            else if ((string)record["Field1"] == "Debug")
                            {
                                // The presence of the Debug key alone turns debug output on; its
                                // value column is not read.
                                fFTParamCSV.debug = true;
                            }
                            else if ((string)record["Field1"] == "結合方法")
                            {
                                // A join name other than the two recognized ones falls back to
                                // None, which is plain concatenation.
                                if ((string)record["Field2"] == "オフセット")
                                {
                                    fFTParamCSV.JoinType = FFTWaveJoinType.SplineOffset;
                                }
                                else if ((string)record["Field2"] == "FirstMinSquer")
                                {
                                    fFTParamCSV.JoinType = FFTWaveJoinType.FirstMinSquer;
                                }
                                else
                                {
                                    fFTParamCSV.JoinType = FFTWaveJoinType.None;
                                }
                            }
                            else if ((string)record["Field1"] == "測定信号１の番号")
                            {
                                fFTParamCSV.Signal_1 = Double.Parse((string)record["Field2"]);
                            }
                            else if ((string)record["Field1"] == "測定信号２の番号")
                            {
                                fFTParamCSV.Signal_2 = Double.Parse((string)record["Field2"]);
                                // The fourth column of this row optionally carries ValidRatio; an
                                // empty cell leaves it unchanged.
                                if ((string)record["Field4"] != "")
                                {
                                    fFTParamCSV.ValidRatio = Double.Parse((string)record["Field4"]);
                                }
                            }
                            else if ((string)record["Field1"] == "測定信号３の番号")
                            {
                                fFTParamCSV.Signal_3 = Double.Parse((string)record["Field2"]);
                            }
                            else if ((string)record["Field1"] == "窓関数名")
                            {
                                // Unlike the join method, an unknown window name is fatal: the
                                // parameter object is dropped and the read fails.
                                if ((string)record["Field2"] == "ハニング")
                                {
                                    fFTParamCSV.Window = FFTParamWindow.Hann;
                                }
                                else if ((string)record["Field2"] == "ハミング")
                                {
                                    fFTParamCSV.Window = FFTParamWindow.Hamming;
                                }
                                else if ((string)record["Field2"] == "矩形")
                                {
                                    fFTParamCSV.Window = FFTParamWindow.Rect;
                                }
                                else
                                {
                                    ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                                    logger.Error("窓関数の値が不正です。");
                                    fFTParamCSV = null;
                                    return false;
                                }
                            }
                            else if ((string)record["Field1"] == "開始周波数に対する有効データ下限値の比率：Kstr")
                            {
                                // EffectiveLowerRate (Kstr) divides MaxFreq when choosing the last
                                // block. EffectiveHigherRate (Kend, below) divides MinFreq when
                                // choosing the first block and when computing the single-run span.
                                fFTParamCSV.EffectiveLowerRate = Double.Parse((string)record["Field2"]);
                            }
                            else if ((string)record["Field1"] == "終端周波数に対する有効データ上限値の比率：Kend")
                            {
                                fFTParamCSV.EffectiveHigherRate = Double.Parse((string)record["Field2"]);
                            }
                            else if ((string)record["Field1"] == "平均化回数")
                            {
                                // AverageNum sets the number of passes per block and also divides
                                // the phase step in FFTCalcRangeOnetime. The optional fourth
                                // column, CenterSampleNum, feeds the single-run sampling period.
                                fFTParamCSV.AverageNum = int.Parse((string)record["Field2"]);
                                if ((string)record["Field4"] != "")
                                {
                                    fFTParamCSV.CenterSampleNum = int.Parse((string)record["Field4"]);
                                }
                            }
                            else if ((string)record["Field1"] == "FFT解析データ数/測定データ数")
                            {
                                // An ExtendRate of 1 means no zero-padding; CalcWaveExtend appends
                                // (ExtendRate - 1) * 256 zeros.
                                fFTParamCSV.ExtendRate = int.Parse((string)record["Field2"]);
                            }
                            else if ((string)record["Field1"] == "開始周波数[Hz]")
                            {
                                // This header row starts the block table. Each later row with a
                                // non-empty first column becomes a divide set, and a repeated
                                // header would discard the sets read so far.
                                DivideSetDefine = true;
                                fFTParamCSV.divideSets = new List<FFTParamDivideSet>();
                            }
                            else
                            {
                                // Rows with an empty first column are skipped after the header.
                                // Each table row must carry start frequency, end frequency,
                                // sampling period and phase-offset step in columns one to four.
                                if (DivideSetDefine && (string)record["Field1"] != "")
                                {
                                    // 周波数分割分を確認していく
                                    FFTParamDivideSet divideSet = new FFTParamDivideSet();
                                    if ((string)record["Field1"] != "")
                                    {
                                        string buffer = (string)record["Field1"];
                                        divideSet.StartFreq = Double.Parse(buffer);
                                    }
                                    else
                                    {
                                        ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                                        logger.Error("開始周波数が記載されていません。");
                                        fFTParamCSV = null;
                                        return false;
                                    }
                                    // A missing end, sampling or phase cell aborts the whole read
                                    // and sets the object to null, rather than skipping the row.
                                    if ((string)record["Field2"] != "")
                                    {
                                        string buffer = (string)record["Field2"];
                                        divideSet.EndFreq = Double.Parse(buffer);
                                    }
                                    else
                                    {
                                        ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                                        logger.Error("終端周波数が記載されていません。");
                                        fFTParamCSV = null;
                                        return false;
                                    }
                                    if ((string)record["Field3"] != "")
                                    {
                                        string buffer = (string)record["Field3"];
                                        divideSet.SamplingPeriody = Double.Parse(buffer);
                                    }
                                    else
                                    {
                                        ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                                        logger.Error("サンプリングタイムが記載されていません。");
                                        fFTParamCSV = null;
                                        return false;
                                    }
                                    if ((string)record["Field4"] != "")
                                    {
                                        string buffer = (string)record["Field4"];
                                        divideSet.PhaseOffset = Double.Parse(buffer);
                                    }
                                    else
                                    {
                                        ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                                        logger.Error("位相オフセット増加量が記載されていません。");
                                        fFTParamCSV = null;
                                        return false;
                                    }
                                    // Sets are kept in file order, and block selection and
                                    // CombineResult address them by that position.
                                    fFTParamCSV.divideSets.Add(divideSet);
                                }
                            }
                        }

                        // Reaching the end of the file counts as success even if no frequency
                        // table was found.
                        return true;
                    }
                }
            }
            catch (IOException)
            {
                // IOException is caught first so that locked or unreadable files get their own
                // message. Both catches return false without setting fFTParamCSV to null.
                ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                logger.Error("ファイルが読み書き禁止です。");
                return false;
            }
            catch (Exception ex)
            {
                ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                logger.Error(ex.Message);
                logger.Error(ex.StackTrace);
                return false;
            }

        }

        // 解析すべき分割周波数の開始ポイントと終了ポイントをチェックする
        //  戻り値は処理が可能かどうかの真偽値
        private bool FFTGetParamListStartEnd(out int start, out int end)
        {
            // -1 marks "not found" for both indices; if either is still -1 afterwards, the method
            // fails.
            start = end = -1;
            for (int no = 0; no < fFTParamCSV.divideSets.Count; no++)
            {
                // start is fixed at the first set whose end frequency reaches MinFreq / Kend.
                // Example: sets 10-100, 80-800 and 600-6000 with MinFreq 50 and Kend 0.8 give a
                // threshold of 62.5, so start = 0.
                if (start == -1)
                {
                    // 終了周波数が測定開始周波数/K_high以上
                    if (MinFreq / fFTParamCSV.EffectiveHigherRate <= fFTParamCSV.divideSets[no].EndFreq)
                    {
                        start = no;
                    }
                }
                // 開始周波数が測定終了周波数/K_low未満
                if (MaxFreq / fFTParamCSV.EffectiveLowerRate > fFTParamCSV.divideSets[no].StartFreq)
                {
                    // end keeps moving to the last set whose start lies below MaxFreq / Kstr.
                    // Continuing the example with MaxFreq 500 and Kstr 1.2, the threshold is about
                    // 416.7, sets 0 and 1 qualify, end = 1, and blocks 0 and 1 are measured.
                    end = no;
                }
            }

            if (start == -1 || end == -1)
            {
                return false;
            }
            return true;
        }

        // 周波数範囲が狭い場合は一回の実行で解析が出来る。
        // その場合は、UI指定を最低周波数と考えて１回のみ実行する。
        private FFTParamDivideSet FFTCheckOneTimeExec()
        {
            // OnceSampling is the end frequency that a single block starting at MinFreq would
            // reach. Example: ValidRatio 4, MinFreq 10 and Kend 1 give Ceiling(40) = 40. With
            // MaxFreq 30 the whole span fits and one computed block is used; with MaxFreq 50 the
            // CSV blocks are used.
            double OnceSampling = (int)Math.Ceiling(fFTParamCSV.ValidRatio * MinFreq / fFTParamCSV.EffectiveHigherRate);
            if (OnceSampling >= MaxFreq)
            {
                // 1回の実行で完了
                return FFTCalcRangeOnetime(MinFreq);
            }
            else
            {
                // 2回以上の通信が必要
                return null;
            }
        }

        // １回の測定で実行できる必要レンジを計算で再現する
        private FFTParamDivideSet FFTCalcRangeOnetime(double minFreq)
        {
            // Searches for a start frequency whose block midpoint matches the midpoint of
            // MinFreq..MaxFreq within 1 %, correcting by half the midpoint error each time, for at
            // most 11 tries. The parameter hides the MinFreq field, but the target still uses the
            // field.
            FFTParamDivideSet divideSet = new FFTParamDivideSet();
            // K = 2 halves each correction step, which damps the search.
            double K = 2;    //係数
            double TargetMidFreq = (MinFreq + MaxFreq) / 2;
            double midFreq;
            double errRate;
            for (int r = 0; r <= 10; r++)
            {
                // 開始周波数以降を探索して値を確認する。
                divideSet.StartFreq = minFreq;
                // The end frequency follows the same ValidRatio / Kend rule as
                // FFTCheckOneTimeExec, rounded up to a whole number.
                divideSet.EndFreq = (int)Math.Ceiling(fFTParamCSV.ValidRatio * minFreq / fFTParamCSV.EffectiveHigherRate);
                // The sampling period is the reciprocal of 0.00005 * CenterSampleNum * midpoint,
                // rounded half away from zero to a whole number. A large enough midpoint gives 0,
                // which is raised to 1 only when the search converges.
                divideSet.SamplingPeriody = (int)Math.Round(1 / (0.00005 * fFTParamCSV.CenterSampleNum * (divideSet.EndFreq + divideSet.StartFreq) / 2), MidpointRounding.AwayFromZero);
                // Phase step per averaging pass: 360 * midpoint * SamplingPeriody * 0.00005,
                // divided by AverageNum, so the AverageNum passes share out that product evenly.
                divideSet.PhaseOffset = 360 * (((divideSet.EndFreq + divideSet.StartFreq) / 2) * (divideSet.SamplingPeriody * 0.00005)) / fFTParamCSV.AverageNum;
                midFreq = (divideSet.EndFreq + divideSet.StartFreq) / 2;

                // Trace with ValidRatio 4, Kend 1, MinFreq 10 and MaxFreq 30 (target 20). 10..40
                // gives midpoint 25, error 25 %, so minFreq becomes 7.5. 7.5..30 gives 18.75, so
                // minFreq becomes 8.125. 8.125..33 gives 20.5625, so minFreq becomes 7.84375.
                // 7.84375..32 gives about 19.92, error 0.4 %, and the loop stops.
                errRate = Math.Abs((TargetMidFreq - midFreq) / TargetMidFreq);
                if (errRate > 0.01)
                {
                    // 誤差が大きかったらminFreqを修正する
                    minFreq -= (midFreq - TargetMidFreq) / K;
                }
                else
                {
                    if (divideSet.SamplingPeriody <= 0)
                    {
                        divideSet.SamplingPeriody = 1;
                    }
                    break;
                }
            }

            // If 11 tries do not converge, the last candidate is returned without the
            // SamplingPeriody clamp.
            return divideSet;
        }

        // セットされた FFTParamDivideSet 構造体のデータを使って指定したモードでサンプリングを取る。
        private FreqAnalyzeStatus GetSamplingDatas(FFTParamDivideSet current, int avgCount)
        {
            // On success the returned status is Start; callers only test for Error.
            FreqAnalyzeStatus status = new FreqAnalyzeStatus();
            status.status = FreqAnalyzeStatusType.Start;
            status.result = CommManage_Result.Success;

            // 周波数等のパラメータを設定する
            // 完了したら fFTsampleDatasに情報が格納される。
            fFTsampleDatas = new FFTsampleDatas();
            fFTsampleDatas.finish = false;
            fFTsampleDatas.result = CommManage_Result.Success;
            fFTsampleDatas.Signal1 = null;
            fFTsampleDatas.Signal2 = null;
            // Format 10 supplies the per-address type map that this write and the reads in
            // GetFreqSmaplesCallback both pass to CommManage.
            SpecialDataFormat special_format = ParamManage.GetInstance().SpecialData_LoadFormat(AxisSelected, 10);
            Dictionary<int, PType> loc_type = special_format.GetLocationType();

            // チャープ率  
            double Chirp_k = (current.EndFreq-current.StartFreq) / (current.SamplingPeriody * 0.00005 * 256);
            // 位相オフセット
            double PhaseOffset = current.PhaseOffset * avgCount;

            // The chirp rate spreads the block's span over SamplingPeriody * 0.00005 * 256.
            // Example: start 10, end 100 and SamplingPeriody 4 give 90 / 0.0512 ≈ 1757.8.
            // PhaseOffset grows linearly with avgCount: pass 0 starts at 0, pass 1 one step later,
            // and so on.
            CommManage_RwParameter[] rwParam_set;
            // Both modes write the same eight addresses; they differ only in which CSV signal
            // number goes to address 3.
            if (MeasureSelected == 0)
            {
                // 測定モードが周波数特性
                rwParam_set = new CommManage_RwParameter[]
                {
                new CommManage_RwParameter{ Axis = AxisSelected, Address = 2, Data = fFTParamCSV.Signal_1, },
                new CommManage_RwParameter{ Axis = AxisSelected, Address = 3, Data = fFTParamCSV.Signal_2,  },
                new CommManage_RwParameter{ Axis = AxisSelected, Address = 4, Data = current.StartFreq, },
                new CommManage_RwParameter{ Axis = AxisSelected, Address = 5, Data = current.SamplingPeriody,},
                new CommManage_RwParameter{ Axis = AxisSelected, Address = 6, Data = PhaseOffset},
                new CommManage_RwParameter{ Axis = AxisSelected, Address = 7, Data = 0 },
                new CommManage_RwParameter{ Axis = AxisSelected, Address = 8, Data = Chirp_k }, // チャープ率
                new CommManage_RwParameter{ Axis = AxisSelected, Address = 10, Data = ChirpAmplitude},  // チャープ信号振幅
                };
            }
            else
            {
                // 測定モードが発振駆動
                rwParam_set = new CommManage_RwParameter[]
                {
                new CommManage_RwParameter{ Axis = AxisSelected, Address = 2, Data = fFTParamCSV.Signal_1, },
                new CommManage_RwParameter{ Axis = AxisSelected, Address = 3, Data = fFTParamCSV.Signal_3,  },
                new CommManage_RwParameter{ Axis = AxisSelected, Address = 4, Data = current.StartFreq, },
                new CommManage_RwParameter{ Axis = AxisSelected, Address = 5, Data = current.SamplingPeriody,},
                new CommManage_RwParameter{ Axis = AxisSelected, Address = 6, Data = PhaseOffset},
                new CommManage_RwParameter{ Axis = AxisSelected, Address = 7, Data = 0 },
                new CommManage_RwParameter{ Axis = AxisSelected, Address = 8, Data = Chirp_k },
                new CommManage_RwParameter{ Axis = AxisSelected, Address = 10, Data = ChirpAmplitude},
                };
            }
            // The write must succeed before the sampling action is started. On failure this
            // returns Error without touching the wait flag, and FFTMain exits before it would
            // wait.
            status.result = _commManage.CommandWriteEx(rwParam_set, 10, loc_type, null, true);
            if (status.result != CommManage_Result.Success)
            {
                status.status = FreqAnalyzeStatusType.Error;
                return status;
            }
            else
            {
                if (fFTParamCSV.debug)
                {
                    Console.WriteLine("信号1={0}", fFTParamCSV.Signal_1);
                    Console.WriteLine("信号2={0}", fFTParamCSV.Signal_2);
                    Console.WriteLine("開始周波数={0}", current.StartFreq);
                    Console.WriteLine("サンプリング周期={0}", current.SamplingPeriody);
                    Console.WriteLine("位相オフセット={0}", PhaseOffset);
                    Console.WriteLine("チャープ率={0}", Chirp_k);
                    Console.WriteLine("チャープ信号振幅={0}", ChirpAmplitude);
                }
                // Starting the action registers GetFreqSmaplesCallback, which delivers the
                // samples; this method returns without waiting for them.
                status.result = _commManage.CommandAction_GetFreqSamples(AxisSelected, GetFreqSmaplesCallback);
                if (status.result != CommManage_Result.Success)
                {
                    status.status = FreqAnalyzeStatusType.Error;
                    return status;
                }
            }
            return status;
        }
        /// <summary>
        /// Completion handler for the sampling action. Each path ends by setting
        /// fFTsampleDatas.finish to true, and result tells FFTMain whether Signal1 and Signal2 are
        /// usable.
        /// </summary>
        private void GetFreqSmaplesCallback(CommManage_Result result)
        {
            if (result == CommManage_Result.Success)
            {
                SpecialDataFormat special_format = ParamManage.GetInstance().SpecialData_LoadFormat(AxisSelected, 10);
                Dictionary<int, PType> loc_type = special_format.GetLocationType();
                CommManage_RwParameter[] rwParam = new CommManage_RwParameter[]
                { new CommManage_RwParameter { Axis = AxisSelected, Address = 0 },  // FFT結果データ数
                  new CommManage_RwParameter { Axis = AxisSelected, Address = 1 }   // FFT取得の成立状態
                };
                // First read: address 0 holds the number of sample values to fetch, and address 1
                // holds a status that is negative when the measurement failed.
                result = _commManage.CommandReadEx(rwParam, 10, loc_type, null, true);
                if (result != CommManage_Result.Success)
                {
                    ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                    logger.Error("通信結果が読み出せない。");
                    fFTsampleDatas.result = result;
                    fFTsampleDatas.finish = true;
                    return;
                }
                else
                {
                    // 通信成功
                    if ((int)rwParam[1].Data < 0)
                    {
                        ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                        logger.Error("測定失敗しました。");
                        fFTsampleDatas.result = CommManage_Result.ErrorCommunication;
                        fFTsampleDatas.finish = true;
                        return;
                    }
                }
                // Addr0番の値分だけデータを読み取る。そうしたら読み取る位置を定義し直す。
                rwParam = new CommManage_RwParameter[(int)rwParam[0].Data];
                int Addr = 12;
                for (int i = 0; i < rwParam.Length; i++)
                {
                    rwParam[i] = new CommManage_RwParameter { Axis = AxisSelected, Address = Addr };
                    Addr += 2;
                }
                result = _commManage.CommandReadEx(rwParam, 10, loc_type, null, true);
                if (result != CommManage_Result.Success)
                {
                    ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                    logger.Error("通信結果が読み出せない。");
                    fFTsampleDatas.result = result;
                    fFTsampleDatas.finish = true;
                    return;
                }
                else
                {
                    // 測定データを格納
                    int datasNum = rwParam.Length / 2;
                    // The values alternate between the two signals, so N values give N / 2 samples
                    // each, and integer division drops an odd last value. For N = 512 there are
                    // 256 pairs, with Signal1 taken from even and Signal2 from odd positions.
                    fFTsampleDatas.Signal1 = new double[datasNum];
                    fFTsampleDatas.Signal2 = new double[datasNum];
                    for (int i = 0; i < datasNum; i++)
                    {
                        // Address = 12からの2つごと
                        fFTsampleDatas.Signal1[i] = rwParam[i * 2].Data;
                        fFTsampleDatas.Signal2[i] = rwParam[i * 2 + 1].Data;
                    }
                    fFTsampleDatas.result = result;
                    fFTsampleDatas.finish = true;
                    return;
                }
            }
            else
            {
                // A failed action result is stored as it is and ends the wait with no samples.
                ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                logger.Error("通信エラーが発生しています。");
                fFTsampleDatas.result = result;
                fFTsampleDatas.finish = true;
            }
        }

        // fFTsampleDatas.finish がtrueに変更することを確認する。エラーまたは正常受信で実施すべき。
        private async Task<bool> WaitGetSamplingDatas()
        {
            // Polls the flag every 300 ms. The count > 100 check gives up after 101 delays, about
            // 30.3 seconds, and returns false, which FFTMain treats as a timeout. Awaiting
            // Task.Delay leaves the caller's thread free meanwhile.
            int count = 0;
            while (fFTsampleDatas.finish == false)
            {
                if (count > 100)
                {
                    ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                    logger.Error("通信が完了しないため終了します。");
                    return false;
                }
                await Task.Delay(300);
                count++;
            }
            return true;
        }

        // fFTsampleDatasから取得したサンプルデータをCalcInputに値をコピーした後に
        // 窓関数を適用したデータに変換する。
        private FFTsampleCalcDatas CalcWindowFunction(FFTParamDivideSet OneTime)
        {
            // Returns null when no samples are present; CalcWaveExtend and CalcFft pass a null
            // straight through.
            if (fFTsampleDatas == null)
            {
                // FFTサンプルデータが取得できていない場合
                return null;
            }
            if (fFTsampleDatas.Signal1 == null || fFTsampleDatas.Signal2 == null)
            {
                // fFTsampleDatasから取得したデータが不正な場合
                return null;
            }
            // Copying into lists leaves fFTsampleDatas untouched and gives CalcWaveExtend storage
            // it can grow.
            FFTsampleCalcDatas result = new FFTsampleCalcDatas();
            result.Signal1 = new List<double>();
            result.Signal2 = new List<double>();
            for (int i = 0; i < fFTsampleDatas.Signal1.Length; i++)
            {
                result.Signal1.Add(fFTsampleDatas.Signal1[i]);
                result.Signal2.Add(fFTsampleDatas.Signal2[i]);
            }

            // With CSV blocks the configured window is used; with a single computed block Hann is
            // forced regardless of the CSV.
            if (OneTime == null)
            {
                // ValidRatioで分割していて周波数が広く定義できている時
                // 窓関数は指定されているものを使用する。
                if (fFTParamCSV.Window == FFTParamWindow.Hann)
                {
                    // The same periodic window multiplies both signals sample by sample, so both
                    // are shaped identically before the FFT.
                    double[] windowFunc = Window.HannPeriodic(result.Signal1.Count);
                    result.Signal1 = result.Signal1.Select((v, i) => v * windowFunc[i]).ToList();
                    result.Signal2 = result.Signal2.Select((v, i) => v * windowFunc[i]).ToList();
                }
                else if (fFTParamCSV.Window == FFTParamWindow.Hamming)
                {
                    double[] windowFunc = Window.HammingPeriodic(result.Signal1.Count);
                    result.Signal1 = result.Signal1.Select((v, i) => v * windowFunc[i]).ToList();
                    result.Signal2 = result.Signal2.Select((v, i) => v * windowFunc[i]).ToList();
                }
                else
                {
                    // 矩形窓は特に変更がないため、計算省略。
                }
            }
            else
            {
                // 周波数範囲が狭い時はハニング窓を使用する。
                double[] windowFunc = Window.HannPeriodic(result.Signal1.Count);
                result.Signal1 = result.Signal1.Select((v, i) => v * windowFunc[i]).ToList();
                result.Signal2 = result.Signal2.Select((v, i) => v * windowFunc[i]).ToList();
            }
            return result;
        }

        // FFT解析対象信号を指定したレートで0で埋める拡張を実施する
        private FFTsampleCalcDatas CalcWaveExtend(FFTsampleCalcDatas data)
        {
            if (data == null)
            {
                return null;
            }
            if (data.Signal1 == null || data.Signal2 == null)
            {
                return null;
            }

            // Example: ExtendRate 4 appends 3 * 256 = 768 zeros to each signal, and ExtendRate 1
            // or less appends none. The padding depends only on ExtendRate, not on the sample
            // count, and the input object is modified in place and returned.
            int extendSampleCount = fFTParamCSV.ExtendRate - 1;

            // Extend rate分だけ実行点を追加することになる。
            for (int i = 0; i < extendSampleCount * 256; i++)
            {
                data.Signal1.Add(0);
                data.Signal2.Add(0);
            }
            return data;
        }

        // サンプルデータに対してFFTを実行する。
        private FFTDatas CalcFft(FFTsampleCalcDatas data)
        {
            if (data == null)
            {
                return null;
            }
            if (data.Signal1 == null || data.Signal2 == null)
            {
                return null;
            }
            // Both signals become complex arrays that Fourier.Forward transforms in place.
            // AsymmetricScaling leaves the forward result unscaled, and CalcGainPhase divides
            // magnitudes by half the length.
            FFTDatas result = new FFTDatas
            {
                Signal1 = data.Signal1.Select(v => new System.Numerics.Complex(v,0)).ToArray(),
                Signal2 = data.Signal2.Select(v => new System.Numerics.Complex(v,0)).ToArray()
            };
            MathNet.Numerics.IntegralTransforms.Fourier.Forward(result.Signal1, FourierOptions.AsymmetricScaling);
            MathNet.Numerics.IntegralTransforms.Fourier.Forward(result.Signal2, FourierOptions.AsymmetricScaling);

            // 周波数特性の時はモータデータから求めたゲインを加える。
            if (MeasureSelected == 0)
            {
                ParamManage parammanage = ParamManage.GetInstance();
                // Motor data item 0x07DF for the axis supplies the scaling value. The factor
                // applied below equals its reciprocal: for example, 0.5 doubles Signal2, about
                // +6.02 dB.
                double mtrinf_Jpy = parammanage.GetMotorData(AxisSelected, 0x07DF);
                // The dB gain scales each complex bin of the response (Signal2) by 10^(Gain/20),
                // so the Gain2/Gain1 ratio moves by Gain dB.
                double Gain = 20 * Math.Log10((1/mtrinf_Jpy));
                return new FFTDatas{
                    Signal1 = result.Signal1,
                    Signal2 = result.Signal2.Select(v => v * Math.Pow(10, Gain / 20)).ToArray()
                };
            }
            else
            {
                return result;
            }
        }

        // FFT解析結果の複数回答の平均値を計算する
        private FFTDatas CalcAverage(List<FFTDatas> datas)
        {
            // Null, empty, or a null first entry gives null. All entries are expected to have the
            // same length as the first.
            if (datas == null)
            {
                return null;
            }
            if (datas.Count == 0)
            {
                return null;
            }
            if (datas[0] == null)
            {
                return null;
            }
            int dataNum = datas.Count;
            int index_max = datas[0].Signal1.Length;
            FFTDatas result = new FFTDatas
            {
                Signal1 = new System.Numerics.Complex[index_max],
                Signal2 = new System.Numerics.Complex[index_max]
            };
            // Real and imaginary parts are averaged separately, so phase is kept and uncorrelated
            // parts cancel. Example: bins 1+1i and 3-1i average to 2+0i.
            for (int index = 0; index < index_max; index++)
            {
                double tmp1, tmp2, tmp3, tmp4;
                tmp1 = tmp2 = tmp3 = tmp4 = 0.0;
                for (int no = 0; no < dataNum; no++)
                {
                    tmp1 += datas[no].Signal1[index].Real;
                    tmp2 += datas[no].Signal1[index].Imaginary;
                    tmp3 += datas[no].Signal2[index].Real;
                    tmp4 += datas[no].Signal2[index].Imaginary;
                }
                result.Signal1[index] = new System.Numerics.Complex(tmp1 / dataNum, tmp2 / dataNum);
                result.Signal2[index] = new System.Numerics.Complex(tmp3 / dataNum, tmp4 / dataNum);
            }
            return result;
        }


        // FFT解析結果の複数の周波数解析グループを一本化する
        // ソートを掛けておき、同じ周波数の値の場合は平均を取って統一する。
        private List<FFTResultData> CombineResult(List<FFTDatas> datas, int start, int end)
        {
            // Returns null for null or empty input.
            if (datas == null)
            {
                return null;
            }
            if (datas.Count <= 0)
            {
                return null;
            }

            // no walks the divide-set indices from start while read walks datas from 0, so
            // datas[read] must be the spectrum measured for set no.
            int no = start;
            int read = 0;
            List<FFTResultData> result = new List<FFTResultData>();
            while (no <= end)
            {
                // 数値の加工
                FFTParamDivideSet freqSet = fFTParamCSV.divideSets[no];
                // Each block's spectrum is cut to its own StartFreq..EndFreq and turned into gain
                // and phase points before joining.
                List<FFTResultData> getResult = CalcGainPhase(datas[read],freqSet, read);
                if (fFTParamCSV.debug)
                {
                    string fileTitle = "EachResult_" + read.ToString();
                    DebugDump_FFTResultDatas(fileTitle, getResult);
                }
                // None appends the points unchanged. The other two methods first compute one
                // offset from the block's lowest point and subtract it from all of the block's
                // points, which shifts the whole block onto the curve built so far.
                if (fFTParamCSV.JoinType == FFTWaveJoinType.None)
                {
                    // 計算で上がった値をそのままくっつける
                    foreach (FFTResultData calcData in getResult)
                    {
                        FFTResultData add = new FFTResultData
                        {
                            Freq = calcData.Freq,
                            Gain = calcData.Gain,
                            Phase = calcData.Phase
                        };
                        result.Add(add);
                    }
                }
                else if (fFTParamCSV.JoinType == FFTWaveJoinType.SplineOffset)
                {
                    // 計算で上がった値が、既存の値の線形補間に乗るように対象値加減する
                    FFTResultData offset = FFTparamGetSplineOffset(getResult, result);
                    foreach (FFTResultData calcData in getResult)
                    {
                        FFTResultData add = new FFTResultData
                        {
                            Freq = calcData.Freq,
                            Gain = calcData.Gain - offset.Gain,
                            Phase = calcData.Phase - offset.Phase
                        };
                        result.Add(add);
                    }
                }
                else if (fFTParamCSV.JoinType == FFTWaveJoinType.FirstMinSquer)
                {
                    // 計算で上がった値が、既存の値の最小二乗法を使った値に乗るように対象値を加減する
                    FFTResultData offset = FFTparamGetFirstMinSqueaOffset(getResult, result);
                    foreach (FFTResultData calcData in getResult)
                    {
                        FFTResultData add = new FFTResultData
                        {
                            Freq = calcData.Freq,
                            Gain = calcData.Gain -offset.Gain,
                            Phase = calcData.Phase -offset.Phase
                        };
                        result.Add(add);
                    }
                }
                read++;
                no++;
            }
            // ソートして重複値を排除してそろえる。
            Comparison<FFTResultData> comparison = new Comparison<FFTResultData>(CompareFreq);
            // Equal frequencies end up adjacent, so the merge below groups them.
            result.Sort(comparison);
            // Merge pass: each run of consecutive points whose frequency is within a relative 1e-8
            // of the run's first point becomes one point with the mean gain and phase. Example:
            // (100, -3), (100, -5) and (105, -4) become (100, -4) and (105, -4).
            read = 0;
            List<FFTResultData> return_data = new List<FFTResultData>();
            read = 0;
            while (read < result.Count)
            {
                int dataCount = 1;
                double freq = result[read].Freq;
                double gain = result[read].Gain;
                double phase = result[read].Phase;
                for (int i = read+1; i < result.Count; i++)
                {
                    // ほぼ一致していたら、同じ周波数だと定義づけする
                    if (Math.Abs((result[read].Freq - result[i].Freq) / result[i].Freq) <= 0.00000001)
                    {
                        dataCount++;
                        gain += result[i].Gain;
                        phase += result[i].Phase;
                    }
                    else
                    {
                        // 同じ値ではなくなっていったら終了
                        break;
                    }
                }
                // 値のカウントが２以上の時は同じ値が何点か連続で並んでいるので、値を統合化する
                if (dataCount > 1)
                {
                    FFTResultData buffer = new FFTResultData
                    {
                        Freq = result[read].Freq,
                        Gain = gain / dataCount,
                        Phase = phase / dataCount
                    };
                    return_data.Add(buffer);
                    // Skipping dataCount - 1 here, plus the increment below, moves read past the
                    // whole run.
                    read += dataCount-1;
                }
                else
                {
                    // 単独のデータはそのまま使う
                    FFTResultData buffer = new FFTResultData
                    {
                        Freq = result[read].Freq,
                        Gain = gain,
                        Phase = phase
                    };
                    return_data.Add(buffer);
                }
                read++;
            }
            return return_data;
        }

        /// <summary>
        /// Equal frequencies return 0, as List.Sort requires.
        /// </summary>
        private static int CompareFreq(FFTResultData a, FFTResultData b)
        {
            int result;
            if (a.Freq > b.Freq)
            {
                result = 1;
            }
            else if (a.Freq < b.Freq)
            {
                result = -1;
            }
            else
            {
                result = 0;
            }
            return result;
        }


        /// <summary>
        /// Converts one spectrum into points for a block. Bin i has frequency i / (0.00005 *
        /// SamplingPeriody * N), the gain is 20 log10 of the Signal2/Signal1 amplitude ratio, and
        /// the phase is the angle difference in degrees. index only names the debug file.
        /// </summary>
        private List<FFTResultData> CalcGainPhase(FFTDatas data, FFTParamDivideSet freqSet, int index)
        {
            List<FFTResultData> list = new List<FFTResultData>();
            List<FFTResultData> list_all = new List<FFTResultData>();
            for (int i = 0; i < data.Signal1.Length; i++)
            {
                FFTResultData buffer = new FFTResultData();
                // Example: N = 1024 and SamplingPeriody 4 give a bin spacing of 1 / 0.2048 ≈
                // 4.883, so bin 21 is at about 102.5.
                double step = i * 1 / (0.00005 * freqSet.SamplingPeriody * data.Signal1.Length);
                // Dividing by N / 2 turns the unscaled FFT magnitude into an amplitude. It cancels
                // in the ratio below, because both signals have the same length.
                double Gain1 = (data.Signal1[i].Magnitude / (data.Signal1.Length / 2));
                double Phase1 = data.Signal1[i].Phase;
                double Gain2 = (data.Signal2[i].Magnitude / (data.Signal2.Length / 2)); ;
                double Phase2 = data.Signal2[i].Phase;

                // A zero Signal1 amplitude gives an infinite or NaN gain through the division and
                // Log10, and such values are kept as they are.
                double gainRatio = Gain2 / Gain1;
                double gainLog10_v = Math.Log10(gainRatio);
                double gainLog10_res = 20 * gainLog10_v;
                double phase = 57.29577951308232 * (Phase2 - Phase1);//180/Math.PI
                double phase2;
                // Each angle lies between -180 and 180 degrees, so the difference lies in (-360,
                // 360), and one fold of 360 brings it back into -180..180. For example, 200
                // becomes -160 and exactly 180 becomes -180.
                if (phase >= 180)
                {
                    phase2 = phase - 360;
                }
                else if (phase <= -180)
                {
                    phase2 = phase + 360;
                }
                else
                {
                    phase2 = phase;
                }
                // Bins outside the block's StartFreq..EndFreq are dropped, so blocks overlap only
                // where their CSV ranges overlap.
                if (step >= freqSet.StartFreq && step <= freqSet.EndFreq)    // 開始～終端周波数の範囲だけを結果とする
                {
                    buffer.Freq = step;
                    buffer.Gain = gainLog10_res;
                    buffer.Phase = phase2;
                    list.Add(buffer);
                }
                // Debugデータは全部の値を出しておく。
                if (fFTParamCSV.debug)
                {
                    FFTResultData buffer_all = new FFTResultData
                    {
                        Freq = step,
                        Gain = gainLog10_res,
                        Phase = phase2
                    };
                    list_all.Add(buffer_all);
                }
            }
            // With debug on, every bin is dumped whether or not it is in range, and the block
            // index goes into the file name.
            if (fFTParamCSV.debug)
            {
                string buffer = "EarchResult_AllFreq" + index.ToString();
                DebugDump_FFTResultDatas(buffer, list_all);
            }
            return list;
        }


        // 結合時のオフセットを取得する。
        // CurrentResult[0]の値を参照して、combineResultからその周波数の近い位置を探し出して値を決める。
        private FFTResultData FFTparamGetSplineOffset(List<FFTResultData> currnetResult, List<FFTResultData> combineResult)
        {
            // The offset is zero, meaning no shift, when nothing has been combined yet or no
            // bracketing pair is found.
            FFTResultData returndata = new FFTResultData
            {
                Freq = 0.0,
                Gain = 0,        // 見つかるまではゲインを付与しない
                Phase = 0        // 見つかるまでは位相非変化とする。
            };
            if (combineResult.Count == 0)
            {
                return returndata;
            }
            // Scans backward for the last combined point below the new block's lowest frequency,
            // so end + 1 is the first point at or above it.
            int end = combineResult.Count - 1;
            while (end >= 0)
            {
                if (combineResult[end].Freq < currnetResult[0].Freq)
                {
                    break;
                }
                end--;
            }
            // Interpolates between end and end + 1 and returns how far the new point sits above
            // that line. Example: combined (100, -3), (110, -5), (120, -6) and a new first point
            // (104, -2) give ratio 0.4, target -3.8 and offset 1.8, so the whole new block is
            // lowered by 1.8 dB.
            if (end + 1 < combineResult.Count - 1)
            {
                // currentResultの最低周波数の前後の値から線形補間してオフセット量を決める。
                double ratio = (currnetResult[0].Freq - combineResult[end].Freq) / (combineResult[end + 1].Freq - combineResult[end].Freq);
                double target_Gain = combineResult[end].Gain + (combineResult[end+1].Gain-combineResult[end].Gain) * ratio;
                double target_Phase = combineResult[end].Phase + (combineResult[end + 1].Phase - combineResult[end].Phase) * ratio;
                returndata.Freq = currnetResult[0].Freq;
                returndata.Gain = currnetResult[0].Gain - target_Gain;
                returndata.Phase = currnetResult[0].Phase - target_Phase;
            }
            return returndata;
        }

        // 結合方法が最小二乗法との結合のオフセット値を取得する。
        // CurrentResult[0]の値を参照して、combineResultからその周波数の近い位置を探し出して値を決める。
        private FFTResultData FFTparamGetFirstMinSqueaOffset(List<FFTResultData> currnetResult, List<FFTResultData> combineResult)
        {
            FFTResultData returndata = new FFTResultData
            {
                Freq = 0.0,
                Gain = 0,        // 見つかるまではゲインを付与しない
                Phase = 0        // 見つかるまでは位相非変化とする。
            };
            if (combineResult.Count == 0)
            {
                return returndata;
            }
            // Same backward scan as in FFTparamGetSplineOffset.
            int end = combineResult.Count - 1;
            while (end >= 0)
            {
                if (combineResult[end].Freq < currnetResult[0].Freq)
                {
                    break;
                }
                end--;
            }

            // Up to five combined points are fitted, starting at end and moving upward, stopping
            // before the last combined point.
            int minSqueaPalam = 5;      // 最大5点を使って最小二乗法の計算をする。
            int minSqueaPalamCount = 0;

            //　最小二乗法のための足し合わせ値
            double sum_gainX = 0;
            double sum_phaseX = 0;
            double sum_X2 = 0;

            double sum_freq = 0;
            double sum_gain = 0;
            double sum_phase = 0;


            while (end < combineResult.Count-1 && minSqueaPalamCount < minSqueaPalam)
            {
                // Sums for the least-squares fit, with frequency as x and gain or phase as y.
                sum_freq += combineResult[end].Freq;
                sum_gain += combineResult[end].Gain;
                sum_phase += combineResult[end].Phase;

                sum_gainX += combineResult[end].Gain * combineResult[end].Freq;
                sum_phaseX += combineResult[end].Phase * combineResult[end].Freq;
                sum_X2 += Math.Pow(combineResult[end].Freq, 2);

                minSqueaPalamCount++;
                end++;
            }
            // Ordinary least-squares line, slope = (Σxy − n·x̄·ȳ) / (Σx² − n·x̄²), evaluated at
            // the new block's lowest frequency. Example: combined gains 0, -1, -2, -3 at 100, 110,
            // 120, 130 and a new first point at 105 fit the first three points, giving slope -0.1
            // and intercept 10. The fit is -0.5 at 105, so a new first gain of 1 gives an offset
            // of 1.5.
            if (minSqueaPalamCount > 0)
            {
                // 傾きと切片を計算
                double ave_freq = sum_freq / minSqueaPalamCount;
                double ave_gain = sum_gain / minSqueaPalamCount;
                double ave_phase = sum_phase / minSqueaPalamCount;

                double slope_gain = (sum_gainX - (minSqueaPalamCount * ave_gain * ave_freq)) / (sum_X2 - (minSqueaPalamCount * Math.Pow(ave_freq, 2)));
                double slope_phase = (sum_phaseX - (minSqueaPalamCount * ave_phase * ave_freq)) / (sum_X2 - (minSqueaPalamCount * Math.Pow(ave_freq, 2)));
                double intersep_gain = ave_gain - slope_gain * ave_freq;
                double intersep_phase = ave_phase - slope_phase * ave_freq;

                // currentResultの最低周波数に対する値を出し
                double target_Gain = slope_gain * currnetResult[0].Freq + intersep_gain;
                double target_Phase = slope_phase * currnetResult[0].Freq + intersep_phase;

                //加算の値を取得

                returndata.Freq = currnetResult[0].Freq;
                returndata.Gain = currnetResult[0].Gain - target_Gain;
                returndata.Phase = currnetResult[0].Phase - target_Phase;

            }
            return returndata;
        }


        // ピーク解析のリクエストを受けて表示する。
        public FreqAnalysisPeakCalcStatus FreqAnalysisCalcPeak(out FreqAnalysisPeakCalcPoint resultData)
        {
            // ここでのresultDataは Freq / Gainの2値。
            FreqAnalysisPeakCalcStatus status = new FreqAnalysisPeakCalcStatus();
            // resultData is assigned in all cases, and holds 0/0 on early errors.
            resultData = new FreqAnalysisPeakCalcPoint                                                          // 計算結果
            {
                freq = 0,
                gain = 0
            };
            FreqAnalysisPeakCalc datas = new FreqAnalysisPeakCalc();

            // Requires a completed FFTMain; fFTResult is null before the first successful run.
            if (fFTResult == null)
            {
                status.status = FreqAnalysisPeakCalcStatusType.Error;
                status.msg = "周波数解析未実行";
                ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                logger.Error("Error - FFT結果が存在しません。周波数解析を実行してください");
                return status;
            }


            // Minは下限値、Maxは上限値として突っ込む。
            FreqAnalysisPeakCalcPoint p1 = FreqPeakAnalysisGetFreqGain(fFTResult, PeakMinFreq, out status);
            if (status.status != FreqAnalysisPeakCalcStatusType.Normal)
            {
                return status;
            }
            FreqAnalysisPeakCalcPoint p2 = FreqPeakAnalysisGetFreqGain(fFTResult, PeakMaxFreq, out status);
            if (status.status != FreqAnalysisPeakCalcStatusType.Normal)
            {
                return status;
            }

            datas.p1 = new FreqAnalysisPeakCalcPoint
            {
                freq = p1.freq,
                gain = p1.gain
            };
            datas.p2 = new FreqAnalysisPeakCalcPoint
            {
                freq = p2.freq,
                gain = p2.gain
            };

            // f3,g3を上の値から引っ張ってくる。
            FreqAnalysisPeakCalcPoint p3 = FreqPeakAnalysisGetf3g3(fFTResult, datas, out status);
            if (status.status != FreqAnalysisPeakCalcStatusType.Normal)
            {
                return status;
            }
            datas.p3 = new FreqAnalysisPeakCalcPoint
            {
                freq = p3.freq,
                gain = p3.gain
            };

            // FFTCalcPeak derives the peak from the three points. The result is accepted only if
            // the frequencies are ordered p1 < p3 < peak < p2 and the gain is a number.
            FreqAnalysisPeakCalcPoint resultPoint = FFTCalcPeak(datas);
            resultData.freq = resultPoint.freq;
            resultData.gain = resultPoint.gain;

            // 妥当な点かを確認するためp1<p3<m<p2の関係が満たされているかを確認する。
            if ( datas.p1.freq < datas.p3.freq && datas.p3.freq < resultPoint.freq && resultPoint.freq < datas.p2.freq && !double.IsNaN(resultPoint.gain))
            {
                // On success, status still holds the Normal value from the p3 lookup.
                return status;
            }
            else
            {
                status.status = FreqAnalysisPeakCalcStatusType.Error;
                status.msg = "ピーク解析結果異常";
                ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                logger.Error("Error - ピーク解析がf1<f3<fn<f2の関係になっていない。");
                return status;
            }
        }
        /// <summary>
        /// Finds the neighbouring pair with Freq[i] &lt; target &lt;= Freq[i+1] and interpolates
        /// the gain linearly there. Example: (100, -10) and (110, -6) with target 105 give -8. A
        /// target at or below the first frequency, or above the last, yields null with status
        /// Error.
        /// </summary>
        private FreqAnalysisPeakCalcPoint FreqPeakAnalysisGetFreqGain(List<FFTResultData> fftdata, double targetFreq, out FreqAnalysisPeakCalcStatus status)
        {
            status = new FreqAnalysisPeakCalcStatus();
            FreqAnalysisPeakCalcPoint result = null;
            for(int i = 0; i < fftdata.Count - 1; i++)
            {
                if (fftdata[i].Freq < targetFreq && targetFreq <= fftdata[i + 1].Freq)
                {
                    if (fftdata[i + 1].Freq == targetFreq)
                    {
                        result = new FreqAnalysisPeakCalcPoint
                        {
                            freq = targetFreq,
                            gain = fftdata[i + 1].Gain
                        };
                        return result;
                    }
                    else
                    {
                        result = new FreqAnalysisPeakCalcPoint
                        {
                            freq = targetFreq,
                            gain = fftdata[i].Gain + (fftdata[i + 1].Gain - fftdata[i].Gain) * ((targetFreq - fftdata[i].Freq) / (fftdata[i + 1].Freq - fftdata[i].Freq))
                        };
                        return result;
                    }

                }
            }
            status.status = FreqAnalysisPeakCalcStatusType.Error;
            status.msg = "指定周波数範囲データ無し";
            ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            logger.Error("Error - 指定されている周波数範囲のFFT結果が存在しません。");
            return result;
        }

        /// <summary>
        /// E1 and E2 turn dB differences into linear amplitude ratios, because exp(x / log10(e))
        /// equals 10^x. The peak frequency is a weighted root mean square of f1 and f2, with weight
        /// E1 on f1 and 1 on f2. For equal gains, E1 = 1, so f1 = 100 and f2 = 200 give sqrt(25000)
        /// ≈ 158.1.
        /// </summary>
        public FreqAnalysisPeakCalcPoint FFTCalcPeak(FreqAnalysisPeakCalc data)
        {
            FreqAnalysisPeakCalcPoint resultdata = new FreqAnalysisPeakCalcPoint();
            double E1 = Math.Exp((data.p1.gain-data.p2.gain) / 20 / Math.Log10(Math.Exp(1)));
            double E2 = Math.Exp((data.p1.gain - data.p3.gain) / 20 / Math.Log10(Math.Exp(1)));
            double Center_Freq = Math.Sqrt((E1 * Math.Pow(data.p1.freq, 2) + Math.Pow(data.p2.freq, 2)) / (E1 + 1));
            // The gain comes from p1, p3 and the center frequency, and the square root below is
            // not converted back to dB.
            double numerator = Math.Pow(Center_Freq, 2) * (Math.Pow(E2, 2) * Math.Pow(data.p1.freq, 2) - Math.Pow(data.p3.freq, 2));
            double denominator = Math.Pow((Math.Pow(Center_Freq, 2) - Math.Pow(data.p3.freq, 2)), 2) - Math.Pow(E2, 2) * Math.Pow(Math.Pow(Center_Freq, 2) - Math.Pow(data.p1.freq, 2), 2);
            // If the ratio is negative, Sqrt returns NaN, which FreqAnalysisCalcPeak refuses.
            double maxGain = Math.Sqrt(numerator / denominator);
            resultdata.freq = Center_Freq;
            resultdata.gain = maxGain;

            return resultdata;
        }

        /// <summary>
        /// Finds p3, the point where the curve first rises through the level halfway (in dB)
        /// between p1's gain and the largest gain inside PeakMinFreq..PeakMaxFreq.
        /// </summary>
        private FreqAnalysisPeakCalcPoint FreqPeakAnalysisGetf3g3(List<FFTResultData> fftdata, FreqAnalysisPeakCalc f1g1f2g2, out FreqAnalysisPeakCalcStatus status)
        {
            status = new FreqAnalysisPeakCalcStatus();

            //検索範囲のgainとindex
            double maxGain = double.MinValue;
            int maxGainIndex = 0;
            int startIndex = 0;
            int endIndex = 0;

            ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            for (int i = 0; i < fftdata.Count - 1; i++)
            {
                // The maximum and the scan window come from points inside
                // PeakMinFreq..PeakMaxFreq; the last list entry is not examined in this loop.
                if (PeakMinFreq <= fftdata[i].Freq && fftdata[i].Freq <= PeakMaxFreq)
                {
                    if (fftdata[i].Gain > maxGain)
                    {
                        maxGainIndex = i;
                        maxGain = fftdata[i].Gain;
                    }

                    if (startIndex == 0)
                    {
                        startIndex = i - 1;

                        if (startIndex < 0)
                        {
                            startIndex = 0;
                        }
                    }
                    endIndex = i;
                }
            }
            // endIndex is extended one point past the window and clamped to the last index, so the
            // pair straddling PeakMaxFreq is also tested.
            endIndex++;
            if (endIndex >= fftdata.Count)
            {
                endIndex = fftdata.Count - 1;
            }

            // f3を求める。
            for (int i = startIndex; i <= endIndex && i + 1 < fftdata.Count; i++)
            {
                // Looks for the first pair whose gains cross the half level going upward. Example:
                // a maximum of 20 and a p1 gain of 0 give a level of 10; points (150, 8) and (160,
                // 12) cross it, and interpolation gives f3 = 155.
                if ((maxGain + f1g1f2g2.p1.gain) / 2 > fftdata[i].Gain && fftdata[i + 1].Gain >= (maxGain + f1g1f2g2.p1.gain) / 2)
                {
                    FreqAnalysisPeakCalcPoint result;
                    if (fftdata[i + 1].Gain == (maxGain + f1g1f2g2.p1.gain) / 2)
                    {
                        //指定値時
                        result = new FreqAnalysisPeakCalcPoint
                        {
                            freq = fftdata[i + 1].Freq,
                            gain = fftdata[i + 1].Gain
                        };

                        // The maximum must exceed p1, p2 and the half-level point; otherwise the
                        // peak cannot be determined and the lookup fails.
                        if (fftdata[maxGainIndex].Gain <= f1g1f2g2.p1.gain || fftdata[maxGainIndex].Gain <= f1g1f2g2.p2.gain || fftdata[maxGainIndex].Gain <= result.gain)
                        {
                            status.status = FreqAnalysisPeakCalcStatusType.Error;
                            status.msg = "ピーク解析点不定";
                            logger.Error("Error - FFT最大値より大きい値がピーク解析点と認識されている");
                            return null;
                        }
                        else
                        {
                            return result;
                        }
                    }
                    else
                    {
                        //線形補完
                        result = new FreqAnalysisPeakCalcPoint
                        {
                            gain = (maxGain + f1g1f2g2.p1.gain) / 2,
                        };
                        result.freq = fftdata[i].Freq + (fftdata[i + 1].Freq - fftdata[i].Freq) * ((result.gain - fftdata[i].Gain) / (fftdata[i + 1].Gain - fftdata[i].Gain));

                        if (fftdata[maxGainIndex].Gain <= f1g1f2g2.p1.gain || fftdata[maxGainIndex].Gain <= f1g1f2g2.p2.gain || fftdata[maxGainIndex].Gain <= result.gain)
                        {
                            status.status = FreqAnalysisPeakCalcStatusType.Error;
                            status.msg = "ピーク解析点不定";
                            logger.Error("Error - FFT最大値より大きい値がピーク解析点と認識されている");
                            return null;
                        }
                        else
                        {
                            return result;
                        }
                    }
                }
            }
            // With no upward crossing in the window, p3 cannot be fixed.
            status.status = FreqAnalysisPeakCalcStatusType.Error;
            status.msg = "ピーク解析点が特定できない";
            logger.Error("Error - ピーク解析で使用するFFT最大値の1/2となる点が特定できません。");
            return null;
        }



        // ここからはデバッグ用ページ
        private void DebugDump_wave(FFTParamDivideSet set, int avgCount)
        {
            // ネットワーク取得値
            string FileName = DebugOutPath + "\\" + "GetWaves_" + set.StartFreq.ToString() + "_avg" + avgCount.ToString() + ".csv";
            // Dumps the raw samples of one pass before windowing. The file name combines the block
            // start frequency and the pass number, so a later run overwrites the earlier file.
            int dataNum = fFTsampleDatas.Signal1.Length;
            CsvElement_2val[] csvData = new CsvElement_2val[dataNum];
            for (int i = 0; i < dataNum; i++)
            {
                csvData[i] = new CsvElement_2val
                {
                    Data1 = fFTsampleDatas.Signal1[i],
                    Data2 = fFTsampleDatas.Signal2[i]
                };
            }
            DumpCSV_2Val(FileName, csvData);
        }
        private void DebugDump_FFTsampleCalcDatas(string fileTitle,FFTsampleCalcDatas datas, FFTParamDivideSet set, int avgCount)
        {
            // Same naming as DebugDump_wave, with fileTitle in place of the fixed prefix.
            string FileName = DebugOutPath + "\\" + fileTitle + set.StartFreq.ToString() + "_avg" + avgCount.ToString() + ".csv";
            int dataNum = datas.Signal1.Count;
            CsvElement_2val[] csvData = new CsvElement_2val[dataNum];
            for (int i = 0; i < dataNum; i++)
            {
                csvData[i] = new CsvElement_2val
                {
                    Data1 = datas.Signal1[i],
                    Data2 = datas.Signal2[i]
                };
            }
            DumpCSV_2Val(FileName, csvData);
        }
        private void DebugDump_FFTDatas(string fileTitle, FFTDatas datas, FFTParamDivideSet set, int avgCount) 
        {
            string FileName;
            // A negative avgCount, used for the averaged spectrum, drops the pass suffix from the
            // name.
            if (avgCount < 0)
            {
                FileName = DebugOutPath + "\\" + fileTitle + set.StartFreq.ToString() + ".csv";
            }
            else
            {
                FileName = DebugOutPath + "\\" + fileTitle + set.StartFreq.ToString() + "_avg" + avgCount.ToString() + ".csv";
            }
            int dataNum = datas.Signal1.Length;
            // Each bin becomes one row holding the real and imaginary parts of both signals.
            CsvElement_4val[] csvData = new CsvElement_4val[dataNum];
            for (int i = 0; i < dataNum; i++)
            {
                csvData[i] = new CsvElement_4val
                {
                    Data1 = datas.Signal1[i].Real,
                    Data2 = datas.Signal1[i].Imaginary,
                    Data3 = datas.Signal2[i].Real,
                    Data4 = datas.Signal2[i].Imaginary,
                };
            }
            DumpCSV_4Val(FileName, csvData);
        }
        private void DebugDump_FFTResultDatas(string FileHead, List<FFTResultData> data)
        {
            // Writes frequency, gain and phase for each point; the file name is just the given
            // head.
            string FileName = DebugOutPath + "\\" + FileHead + ".csv";
            int dataNum = data.Count;
            CsvElement_3val[] csvData = new CsvElement_3val[dataNum];
            for (int i = 0; i < dataNum; i++)
            {
                csvData[i] = new CsvElement_3val
                {
                    Data1 = data[i].Freq,
                    Data2 = data[i].Gain,
                    Data3 = data[i].Phase
                };
            }
            DumpCSV_3Val(FileName, csvData);
        }

        // ここからデバッグ用のクラスとメソッド
        class CsvElement_2val
        {
            /// <summary>
            /// Property names become the CSV header columns when CsvHelper writes these records.
            /// </summary>
            public double Data1
            {
                get;
                set;
            }
            public double Data2
            {
                get;
                set;
            }
        }

        class CsvElement_3val
        {
            public double Data1
            {
                get;
                set;
            }
            public double Data2
            {
                get;
                set;
            }
            public double Data3
            {
                get;
                set;
            }
        }
        class CsvElement_4val
        {
            public double Data1
            {
                get;
                set;
            }
            public double Data2
            {
                get;
                set;
            }
            public double Data3
            {
                get;
                set;
            }
            public double Data4
            {
                get;
                set;
            }
        }
        /// <summary>
        /// Overwrites the file (append false) with the system default encoding and the invariant
        /// culture, so decimals use '.'. Failures are logged and swallowed, so a debug write cannot
        /// stop the analysis.
        /// </summary>
        private void DumpCSV_2Val(string FileName, CsvElement_2val[] data)
        {
            try
            {
                // StreamWriterの生成
                using (StreamWriter sw = new StreamWriter(FileName, false, Encoding.Default))
                {
                    // CsvWriterの生成
                    using (CsvWriter cw = new CsvWriter(sw, CultureInfo.InvariantCulture))
                    {
                        cw.WriteRecords<CsvElement_2val>(data);
                    }
                }
            }
            catch (IOException)
            {
                ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                logger.Error("Error - ファイルが開きこみ禁止。");
            }
            catch (Exception ex)
            {
                ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                logger.Error(ex.Message);
                logger.Error(ex.StackTrace);
            }
        }
        /// <summary>
        /// Same handling as DumpCSV_2Val, for three-column rows.
        /// </summary>
        private void DumpCSV_3Val(string FileName, CsvElement_3val[] data)
        {
            try
            {
                // StreamWriterの生成
                using (StreamWriter sw = new StreamWriter(FileName, false, Encoding.Default))
                {
                    // CsvWriterの生成
                    using (CsvWriter cw = new CsvWriter(sw, CultureInfo.InvariantCulture))
                    {
                        cw.WriteRecords<CsvElement_3val>(data);
                    }
                }
            }
            catch (IOException)
            {
                ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                logger.Error("Error - ファイルが開きこみ禁止。");
            }
            catch (Exception ex)
            {
                ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                logger.Error(ex.Message);
                logger.Error(ex.StackTrace);
            }
        }
        /// <summary>
        /// Same handling as DumpCSV_2Val, for four-column rows.
        /// </summary>
        private void DumpCSV_4Val(string FileName, CsvElement_4val[] data)
        {
            try
            {
                // StreamWriterの生成
                using (StreamWriter sw = new StreamWriter(FileName, false, Encoding.Default))
                {
                    // CsvWriterの生成
                    using (CsvWriter cw = new CsvWriter(sw, CultureInfo.InvariantCulture))
                    {
                        cw.WriteRecords<CsvElement_4val>(data);
                    }
                }
            }
            catch (IOException)
            {
                ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                logger.Error("Error - ファイルが開きこみ禁止。");
            }
            catch (Exception ex)
            {
                ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                logger.Error(ex.Message);
                logger.Error(ex.StackTrace);
            }
        }
    }
}
