/*
 * Exercises the waveform feature against the drive fixture shared through the "drive" collection.
 * Each test calls InitProject, adds one axis, and works through the WaveformModel singleton and a
 * fresh WaveformMainVM. The first test loads a developer trace file, round-trips a setup file,
 * runs a trace and checks the plotted series, then saves and reloads the waveform file. A path is
 * queued on FileDialog.Next before each read or write. The second test checks that a trace started
 * on a closed port does not stay started.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using MotorSupport.Comm;
using MotorSupport.Param;
using MotorSupport.Waveform;
using OxyPlot.Series;
using Xunit;

namespace MotorSupport.Tests
{
	/// <summary>
	/// Waveform and WaveformSetup: the setup saved and loaded, a trace sampled from the stand-in
	/// drive into the plot, Waveform.json saved and loaded, developer traces added.
	/// </summary>
	[Collection("drive")]
	public class WaveformTests
	{
		private readonly DriveFixture _fx;
		/// <summary>
		/// The model is a process-wide singleton, so state left by one test is visible to the next.
		/// </summary>
		private readonly WaveformModel _model = WaveformModel.GetInstance();
		public WaveformTests(DriveFixture fx) { _fx = fx; }

		/** @brief WaveformSetupVM.WaveformSetyupApply と同じ呼び出し（トレース n はチャンネル n） */
		private void Apply(string sampling, int[] waves, int trigerTarget, int trigerType, string level, bool auto)
		{
			Assert.True(_model.SetWaveform_SamplingTime(sampling));
			// Trace slots 0 to 3 map to channels 0 to 3 in order, and the first argument is an
			// all-zero array.
			Assert.True(_model.SetWaveform_WaveformParameter(new int[4], waves, new[] { 0, 1, 2, 3 }));
			Assert.True(_model.SetWaveform_Triger(trigerTarget, trigerType, level, auto));
		}

		/// <summary>
		/// The cast assumes every series in the graph is a LineSeries. An empty graph yields an
		/// empty array, which the wait loop below treats as not yet plotted.
		/// </summary>
		private static LineSeries[] Series(WaveformMainVM vm) => vm.MainGraphModel.Series.Cast<LineSeries>().ToArray();

		[Fact]
		public void SetupIsKeptTracesAreSampledAndWaveformFileIsReadBack()
		{
			ParamManage.GetInstance().InitProject();
			DriveFixture.AddAxis(1);
			var comm = CommManage.GetInstance();
			string dir = Path.Combine(Path.GetTempPath(), "waveform-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);

			// 開発者トレース（MainWindowVM が _WaveformTrace.json で行う呼び出し）：状態語をそのまま
			string devFile = Path.Combine(dir, "_WaveformTrace.json");
			File.WriteAllText(devFile, "[{\"Name\":\"開発用状態語\",\"Unit\":\"[raw]\",\"MotorWriteValue\":21}]");
			comm.WaveformInit_AddTrace(devFile);
			// LastIndexOf picks the most recently added entry with this name, in case it is
			// already listed. The assert requires it to sit at index 9 or later.
			int dev = Array.LastIndexOf(comm.GetWaveFormNames(), "開発用状態語");
			Assert.True(dev >= 9);
			Assert.Equal("[raw]", comm.GetWaveFormUnit(0, dev));

			// 設定 A を WaveformSetup.json に書き、B に変えてから読み戻す
			var vm = new WaveformMainVM();
			string setup = Path.Combine(dir, "WaveformSetup.json");
			int[] waves = { 5, dev, 4, 7 };    // 位置情報, 開発用, 位置決め完了, BUSY
			Apply("1", waves, 0, 3, "10", false);
			Microsoft.Win32.FileDialog.Next.Enqueue(setup);
			WaveformModel.ActionWaveformWrite(false);
			// Setting B differs from A in every field, so the asserts after the read show the
			// values came from the file and not from memory.
			Apply("5", new[] { 0, 1, 2, 3 }, 1, 0, "0", true);
			Microsoft.Win32.FileDialog.Next.Enqueue(setup);
			WaveformModel.ActionWaveformRead(false);
			Assert.Equal(1, _model.GetWaveform_SamplingTime());
			Assert.Equal(waves, _model.GetWaveform_TraceInfo().Select(t => t.NameId));
			var triger = _model.GetWaveform_Triger();
			// The level string "10" comes back as the double 10.0.
			Assert.Equal((0, 3, 10.0, false), (triger.TrigerTarget, triger.TrigerType, triger.TrigerLevel, triger.AutoTriger));

			// 軸を 45 度へ送ってトレース：位置 ≥ 10 で 2 点目がトリガ、その後 500 点
			Assert.Equal(CommManage_Result.Success, comm.CommandWrite(new[] { new CommManage_RwParameter { Axis = 0, Address = 2202, Data = 45 } }));
			vm.StartTrace.Execute(null);
			Assert.Equal("トレース停止", vm.TraceLabelText);
			// Polls every 20 ms, up to about 20 seconds, until the trace has stopped and all four
			// series exist.
			for (int i = 0; i < 1000 && (_model.GetWaveform_IsStart() || Series(vm).Length < 4); i++)
			{
				Thread.Sleep(20);
			}
			Assert.Equal("トレース開始", vm.TraceLabelText);
			// 選択値は軸・項目順に 2060～：位置決め完了, 位置, BUSY, 開発用
			Assert.Equal(new[] { 0x15, 1, 0x15, 0x15 }, Enumerable.Range(2060, 4).Select(a => _fx.Drive.GetRegister(1, a)));
			var traced = Series(vm);
			Assert.Equal(4, traced.Length);
			// 502 points: X runs from -1 (the sample before the trigger) through 0 (the trigger)
			// to 500, inclusive.
			Assert.Equal(502, traced[0].Points.Count);
			Assert.Equal((-1.0, 500.0), (traced[0].Points[0].X, traced[0].Points[^1].X));
			Assert.All(traced[0].Points, p => Assert.Equal(45, p.Y, 3));
			Assert.All(traced[1].Points, p => Assert.Equal(3, p.Y));    // 運転準備完了 + 位置決め完了
			Assert.All(traced[2].Points, p => Assert.Equal(1, p.Y));
			Assert.All(traced[3].Points, p => Assert.Equal(0, p.Y));

			// Waveform.json に保存して読み込むと同じ波形が描かれる
			string wave = Path.Combine(dir, "Waveform.json");
			Microsoft.Win32.FileDialog.Next.Enqueue(wave);
			vm.WaveformWrite.Execute(null);
			Microsoft.Win32.FileDialog.Next.Enqueue(wave);
			vm.WaveformRead.Execute(null);
			var loaded = Series(vm);
			Assert.Equal(4, loaded.Length);
			for (int i = 0; i < 4; i++)
			{
				// DataPoint equality makes this fail if any X or Y value changes in the JSON round
				// trip.
				Assert.Equal(traced[i].Points, loaded[i].Points);
			}
			// Runs only if every assert passed, so a failure leaves the temp directory behind.
			Directory.Delete(dir, true);
		}

		[Fact]
		public void TraceOnAClosedPortDoesNotStayStarted()
		{
			ParamManage.GetInstance().InitProject();
			DriveFixture.AddAxis(1);
			var vm = new WaveformMainVM();
			_fx.WhileClosed(() =>
			{
				vm.StartTrace.Execute(null);
				Assert.False(_model.GetWaveform_IsStart());
				Assert.Equal("トレース開始", vm.TraceLabelText);
			});
		}
	}
}
