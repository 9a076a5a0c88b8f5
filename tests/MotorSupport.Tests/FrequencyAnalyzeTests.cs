/*
 * Tests the frequency analysis view model against slave 75, whose simulated response has a
 * resonance set by ResonanceHz and ResonanceZeta. The constructor prepares shared state: Shift-JIS
 * encoding, the FFT parameter file under the name the model opens, a fresh project with one axis,
 * servo coil 2 off and no current alarms. One test checks the Bode plot range, the peak and Q, and
 * that the motor-data gain only shifts the gain curve. The other checks servo refusals,
 * overlapping bins and a peak fit that gives NaN.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using MotorSupport.Comm;
using MotorSupport.Common;
using MotorSupport.Display;
using MotorSupport.Param;
using OxyPlot.Series;
using Xunit;

namespace MotorSupport.Tests
{
	/// <summary>
	/// FrequencyAnalyze: chirp samples from the drive, FFT with FFT_param/FFT_PARAM.csv, Bode plot, peak and Q.
	/// </summary>
	[Collection("drive")]
	public class FrequencyAnalyzeTests
	{
		private const int Slave = 75;
		private readonly DriveFixture _fx;

		public FrequencyAnalyzeTests(DriveFixture fx)
		{
			_fx = fx;
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);	// App と同じく SHIFT_JIS を使えるように
			// モデルは実行フォルダ + "FFT_param\FFT_PARAM.csv"（Windows の区切り）を読む：Linux ではその名のファイルを置く
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			if (!OperatingSystem.IsWindows())
			{
				// On Linux the backslash is not a separator, so the model's path names a file
				// literally called "FFT_param\FFT_PARAM.csv" in the base folder, and this copy
				// makes that file exist.
				File.Copy(Path.Combine(dir, "FFT_param", "FFT_PARAM.csv"), dir + "FFT_param\\FFT_PARAM.csv", true);
			}
			ParamManage.GetInstance().InitProject();
			DriveFixture.AddAxis(Slave);
			// Coil 2 off means Button_Servo starts each test from servo off.
			_fx.Drive.SetCoil(Slave, 2, false);
			AlermManage.GetInstance().ClearAllCurrentAlerm();
		}

		[Fact]
		public void ChirpResponseOfAResonanceGivesItsPeakAndQ()
		{
			// Q = 1/(2ζ) = 1/0.2 = 5.
			const double fn = 150, zeta = 0.1;		// 共振 150 Hz, Q = 5
			_fx.Drive.ResonanceHz = fn;
			_fx.Drive.ResonanceZeta = zeta;
			var vm = new FrequencyAnalyzeVM();
			Assert.False(vm.FreqAnalysisEnable);
			vm.Button_Servo.Execute(null);
			Assert.True(vm.FreqAnalysisEnable);

			// 60-300 Hz lies inside the 40-400 Hz block, so the plot uses only that block's bins.
			vm.FreqMin = 60;		// 40-400 Hz のブロックだけで測る
			vm.FreqMax = 300;
			Analyze(vm);
			var gain = Assert.IsType<LineSeries>(Assert.Single(vm.GraphModel.Series));
			Assert.InRange(gain.Points.First().X, 40, 44);		// ボード線図はそのブロックのビン（3.9 Hz 毎）
			Assert.InRange(gain.Points.Last().X, 396, 400);
			vm.PhaseViewToggleCommand.Execute(null);
			Assert.Equal(2, vm.GraphModel.Series.Count);

			vm.PeakFreqMin = 90;
			vm.PeakFreqMax = 225;
			vm.PeakAnalysisCommand.Execute(null);
			// 40-400 Hz ブロックの分解能 1/(256 × 5 × 50us) 以内。Q = fn / 帯域幅で、帯域幅もその分解能で決まる
			double resolution = 1 / (256 * 5 * 0.00005), bandwidth = 2 * zeta * fn;
			Assert.InRange(vm.PeakFreq, fn - resolution, fn + resolution);
			Assert.InRange(vm.PeakQValue, fn / (bandwidth + resolution), fn / (bandwidth - resolution));

			// モータデータのゲイン 20·log10(1/p2015) は応答だけに掛かる：p2015 を 4 から 1 にすると
			// ゲイン曲線全体が 12.04 dB 上がり、位相・ピーク周波数・Q はそのまま
			var phase = ((LineSeries)vm.GraphModel.Series[1]).Points.ToArray();
			(double freq, double q) peak = (vm.PeakFreq, vm.PeakQValue);
			// p2015 goes from 4 to 1, so 20·log10(1/p) rises by 20·log10 4 ≈ 12.04 dB.
			ParamManage.GetInstance().SetMotorData(0, 2015, 1);
			Analyze(vm);
			var raised = (LineSeries)vm.GraphModel.Series[0];
			Assert.Equal(gain.Points.Count, raised.Points.Count);
			// Point counts and every gain point are compared to 9 places, so the only change is
			// the constant offset.
			Assert.All(gain.Points.Zip(raised.Points), p => Assert.Equal(p.First.Y + 20 * Math.Log10(4), p.Second.Y, 9));
			Assert.Equal(phase, ((LineSeries)vm.GraphModel.Series[1]).Points);
			vm.PeakAnalysisCommand.Execute(null);
			Assert.Equal(peak, (vm.PeakFreq, vm.PeakQValue));
		}

		private static void Analyze(FrequencyAnalyzeVM vm)
		{
			vm.Button_FreqAnalyze.Execute(null);
			// The loop allows up to 600 × 50 ms = 30 s for the run to finish.
			for (int i = 0; i < 600 && vm.FreqAnalyzeRunning; i++)
			{
				Thread.Sleep(50);
			}
			Assert.Equal("ステータス :  周波数解析 完了", vm.FreqAnalyzeMsg);
		}

		[Fact]
		public void ServoRefusalsSharedBinsAndAnUnfittablePeak()
		{
			var vm = new FrequencyAnalyzeVM();
			// Error code 8 is present only while servo is pressed, so the refusal comes from it
			// and later steps start clean.
			_fx.Drive.SetErrorCode(Slave, 8);
			vm.Button_Servo.Execute(null);
			_fx.Drive.SetErrorCode(Slave, 0);
			Assert.Equal("ステータス :  サーボOFF", vm.ServoMsg);
			Assert.False(vm.FreqAnalysisEnable);
			// The refusal is recorded as a current alarm whose text is that of error code 8.
			Assert.Contains(AlermManage.GetInstance().CurrentAlermInfo, a => a.Contents == "速度過大");

			// With the port closed the press sends nothing, coil 2 stays off and a port alarm is
			// raised.
			_fx.WhileClosed(() => vm.Button_Servo.Execute(null));
			Assert.False(_fx.Drive.GetCoil(Slave, 2));
			Assert.Contains(AlermManage.GetInstance().CurrentAlermInfo, a => a.Contents == "COMポート未接続");

			// FFT解析データ数/測定データ数 = 1 では 3 ブロックのビン周波数が重なり、ソートで同じ周波数を比べる
			string file = AppDomain.CurrentDomain.BaseDirectory + "FFT_param\\FFT_PARAM.csv";
			Encoding sjis = Encoding.GetEncoding("shift_jis");
			string shipped = File.ReadAllText(file, sjis);
			try
			{
				// A ratio of 1 instead of 4 makes the three blocks' bins coincide. The finally
				// restores the shipped text in Shift-JIS so other tests read the original file.
				File.WriteAllText(file, shipped.Replace("FFT解析データ数/測定データ数,4", "FFT解析データ数/測定データ数,1"), sjis);
				_fx.Drive.ResonanceHz = 240;
				_fx.Drive.ResonanceZeta = 0.05;
				// Servo is pressed again because the earlier presses were refused.
				vm.Button_Servo.Execute(null);
				vm.FreqMin = 10;
				vm.FreqMax = 1000;
				Analyze(vm);

				// 3 点から解いた Q の平方根が負になる（NaN）：正常な結果としては出さない
				vm.PeakFreqMin = 150;
				vm.PeakFreqMax = 360;
				vm.PeakAnalysisCommand.Execute(null);
				// The fit gives a negative square root (NaN), and it is reported as an abnormal
				// result instead of a value.
				Assert.Equal("ピーク解析結果異常", vm.PeakAnalysisMsg);
			}
			finally
			{
				File.WriteAllText(file, shipped, sjis);
			}
		}
	}
}
