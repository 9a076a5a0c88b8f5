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
	/// J15 FrequencyAnalyze: chirp samples from the drive, FFT with FFT_param/FFT_PARAM.csv, Bode plot, peak and Q.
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
				File.Copy(Path.Combine(dir, "FFT_param", "FFT_PARAM.csv"), dir + "FFT_param\\FFT_PARAM.csv", true);
			}
			ParamManage.GetInstance().InitProject();
			DriveFixture.AddAxis(Slave);
			_fx.Drive.SetCoil(Slave, 2, false);
			AlermManage.GetInstance().ClearAllCurrentAlerm();
		}

		[Fact]
		public void ChirpResponseOfAResonanceGivesItsPeakAndQ()
		{
			const double fn = 150, zeta = 0.1;		// 共振 150 Hz, Q = 5
			_fx.Drive.ResonanceHz = fn;
			_fx.Drive.ResonanceZeta = zeta;
			var vm = new FrequencyAnalyzeVM();
			Assert.False(vm.FreqAnalysisEnable);
			vm.Button_Servo.Execute(null);
			Assert.True(vm.FreqAnalysisEnable);

			vm.FreqMin = 60;		// 40-400 Hz のブロックだけで測る
			vm.FreqMax = 300;
			vm.Button_FreqAnalyze.Execute(null);
			for (int i = 0; i < 600 && vm.FreqAnalyzeRunning; i++)
			{
				Thread.Sleep(50);
			}
			Assert.Equal("ステータス :  周波数解析 完了", vm.FreqAnalyzeMsg);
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
		}

		[Fact]
		public void ServoIsRefusedWhileTheDriveAlarmsOrThePortIsClosed()
		{
			var vm = new FrequencyAnalyzeVM();
			_fx.Drive.SetErrorCode(Slave, 8);
			vm.Button_Servo.Execute(null);
			_fx.Drive.SetErrorCode(Slave, 0);
			Assert.Equal("ステータス :  サーボOFF", vm.ServoMsg);
			Assert.False(vm.FreqAnalysisEnable);
			Assert.Contains(AlermManage.GetInstance().CurrentAlermInfo, a => a.Contents == "速度過大");

			_fx.WhileClosed(() => vm.Button_Servo.Execute(null));
			Assert.False(_fx.Drive.GetCoil(Slave, 2));
			Assert.Contains(AlermManage.GetInstance().CurrentAlermInfo, a => a.Contents == "COMポート未接続");
		}
	}
}
