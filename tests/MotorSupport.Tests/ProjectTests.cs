/*
 * Covers the main window's axis list, project files and axis add and delete through ParamManage.
 * ParamManage is a singleton holding three lists indexed by axis: AxisInfo, MotorInfo and
 * IoTableInfo. Each test starts from InitProject, so axis indices count from 0 in the order
 * AddAxis is called. Saving and loading use queued dialog paths and a preset MessageBox answer,
 * and each load is checked against values set before saving. The ProjectInfo test ends by syncing
 * the loaded parameters to the drive held by DriveFixture and polling for the success message.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using Microsoft.Win32;
using MotorSupport.Common;
using MotorSupport.Menu;
using MotorSupport.Param;
using Xunit;

namespace MotorSupport.Tests
{
	/// <summary>
	/// Start, project.json, ProjectInfo (.hrprj), add axis, delete axis.
	/// </summary>
	[Collection("drive")]
	public class ProjectTests
	{
		private readonly DriveFixture _fx;
		private readonly ParamManage _paramManage = ParamManage.GetInstance();
		private readonly string _dir = Directory.CreateTempSubdirectory("motorsupport-project").FullName;

		public ProjectTests(DriveFixture fx)
		{
			_fx = fx;
			_paramManage.InitProject();
			MessageBox.Shown.Clear();
			MessageBox.Answer = MessageBoxResult.Yes;
			FileDialog.Next.Clear();
		}

		[Fact]
		public void StartShowsTheAxesOrOneBlankRow()
		{
			var vm = new MainWindowVM(new MainWindow());
			// With no axes the grid still shows one row with an empty name, and the window stays
			// inactive while the port is open.
			Assert.Equal("", Assert.Single(vm.AxisSource).ShowName);
			Assert.False(vm.IsActive);
			Assert.True(vm.CommOpen);

			DriveFixture.AddAxis(3, MachineryType.BallScrew);
			// The view model reads axes on UpdateAxis. The row then shows the name, "#" plus the
			// slave address, the machinery name and the default lineup motor.
			vm.UpdateAxis();
			var row = Assert.Single(vm.AxisSource);
			Assert.Equal(("軸3", "#3", "ボールねじ", _paramManage.LineupMotorDefaultName),
				(row.ShowName, row.SlaveAddress, row.MachineryName, row.MotorName));
			Assert.True(vm.IsActive);
		}

		[Fact]
		public void CustomMotorWithoutInertiaOrTorqueRowIsLeftOutOfTheLineup()
		{
			// The trailing "/" matters because file names are appended to dir by plain
			// concatenation.
			string motor = Path.Combine("Param", "Motor", "R17PMK440CSC03"), dir = Path.Combine(_dir, "MotorCustom") + "/";
			Directory.CreateDirectory(dir);
			foreach (string name in new[] { "full", "bare" })
			{
				foreach (string end in new[] { "_sp01.csv", "_sp02.csv", "_tn.html" })
				{
					File.Copy(motor + end, dir + name + end);
				}
			}
			File.Copy(motor + "_param.csv", dir + "full_param.csv");
			// bare's parameter file drops the line starting "2222,", which is the only difference
			// from full.
			File.WriteAllLines(dir + "bare_param.csv", File.ReadLines(motor + "_param.csv").Where(l => !l.StartsWith("2222,")));

			var brief = new BriefMotorFile();
			Assert.True(brief.MakeBriefFile(Path.Combine(_dir, "brief.json"), dir));
			Assert.True(brief.LoadFile(Path.Combine(_dir, "brief.json")));
			// Only the full copy enters the brief list, shown under its upper-cased stem.
			Assert.Equal("FULL", Assert.Single(brief.BriefMotors).ShowName);
		}

		[Fact]
		public void ProjectSavedAndLoadedBackEqual()
		{
			var vm = new MainWindowVM(new MainWindow());
			DriveFixture.AddAxis(1);
			DriveFixture.AddAxis(2, MachineryType.BallScrew);
			_paramManage.SetMotorData(1, 2006, 123);
			_paramManage.IoTableInfo[1].RecordNum = 7;
			string file = Path.Combine(_dir, "project.json");
			FileDialog.Next.Enqueue(file);
			// Axis 1 gets 2006 = 123 and an I/O record count of 7, and both are checked after
			// reload.
			vm.Menu_SaveProject.Execute(null);

			MessageBox.Answer = MessageBoxResult.OK;
			// OK accepts the discard prompt, and the project becomes empty.
			vm.Menu_InitProject.Execute(null);
			Assert.Empty(_paramManage.AxisInfo);

			FileDialog.Next.Enqueue(file);
			vm.Menu_LoadProject.Execute(null);
			// Axes come back in saved order with their slave addresses and machinery type, and the
			// grid shows both.
			Assert.Equal(new[] { 1, 2 }, _paramManage.AxisInfo.Select(a => a.SlaveAddress));
			Assert.Equal(MachineryType.BallScrew, _paramManage.AxisInfo[1].MachineryType);
			Assert.Equal(123, _paramManage.GetMotorData(1, 2006));
			Assert.Equal(7, _paramManage.IoTableInfo[1].RecordNum);
			Assert.Equal(2, vm.AxisSource.Count);

			// プロジェクトでないファイルは開けず、今のプロジェクトはそのまま
			string other = Path.Combine(_dir, "other.json");
			File.WriteAllText(other, "not a project");
			FileDialog.Next.Enqueue(other);
			vm.Menu_LoadProject.Execute(null);
			Assert.Contains("指定ファイルが開けませんでした。", MessageBox.Shown);
			// The failed load shows the message and keeps both axes.
			Assert.Equal(2, _paramManage.AxisInfo.Count);
		}

		[Fact]
		public void ProjectInfoNewSaveSaveAsOpenThenSyncsTheDrive()
		{
			var vm = new ProjectInfoVM();
			string first = Path.Combine(_dir, "a.hrprj"), second = Path.Combine(_dir, "b.hrprj");
			MessageBox.Answer = MessageBoxResult.OK;    // 既存プロジェクトがあれば破棄を確認される
			FileDialog.Next.Enqueue(first);
			vm.Button_New.Execute(null);
			Assert.Equal(("新規作成 - 成功", first), (vm.ActionMsg, vm.ProjectFilePath));

			DriveFixture.AddAxis(1);
			_paramManage.SetMotorData(0, 2006, 321);
			// Save writes to the current project path, so no dialog path is queued for it.
			vm.Button_Save.Execute(null);
			Assert.Equal("保存 - 成功", vm.ActionMsg);
			FileDialog.Next.Enqueue(second);
			vm.Button_SaveNew.Execute(null);
			// Save As switches ParamManage to the second path, and the first file still holds the
			// 321 saved above.
			Assert.Equal(second, _paramManage.ProjectFilePath);

			_paramManage.InitProject();
			FileDialog.Next.Enqueue(first);
			vm.Button_Load.Execute(null);
			Assert.Equal("開く - 成功", vm.ActionMsg);
			// The value returns after InitProject, so it was read from a.hrprj.
			Assert.Equal(321, _paramManage.GetMotorData(0, 2006));

			// 読み込み後、ポートが開いていればパラメータをドライブへ同期する
			MessageBox.Answer = MessageBoxResult.Yes;
			new MainWindowVM(new MainWindow()).UpdateCommOpen();
			ParamAutoSync.GetInstance().CheckParamSync();
			// Polls up to 400 × 50 ms = 20 s for the success message, since the sync completes
			// asynchronously.
			for (int i = 0; i < 400 && !MessageBox.Shown.Contains("パラメータの同期が成功しました。"); i++)
			{
				Thread.Sleep(50);
			}
			Assert.Contains("パラメータの同期が成功しました。", MessageBox.Shown);
			Assert.Equal(321, _fx.Drive.GetRegister(1, 2006));
		}

		[Fact]
		public void AddAxisAppendsToTheThreeListsAndRefusesAnUnknownMotor()
		{
			DriveFixture.AddAxis(4);
			// Motor data 2019 holds the slave address given to AddAxis.
			Assert.Equal(4, _paramManage.GetMotorData(0, 2019));
			Assert.Equal(("軸4", _paramManage.LineupBoardDefaultName), (_paramManage.AxisInfo[0].ShowName, _paramManage.AxisInfo[0].BoardName));
			Assert.Equal(ParamManage.IoTable_RecordNumInit, _paramManage.IoTableInfo[0].RecordNum);

			Assert.False(_paramManage.AddMotor("NoSuchMotor", _paramManage.LineupBoardDefaultName, 5, "x", MachineryType.RotaryReducer));
			// A rejected motor adds to none of the three lists.
			Assert.Equal((1, 1, 1), (_paramManage.AxisInfo.Count, _paramManage.MotorInfo.Count, _paramManage.IoTableInfo.Count));
		}

		[Fact]
		public void DeleteAxisKeepsTheThreeListsAligned()
		{
			foreach (int slave in new[] { 1, 2, 3 })
			{
				DriveFixture.AddAxis(slave);
			}
			_paramManage.IoTableInfo[2].RecordNum = 9;
			// Deleting index 1 removes slave 2 from all three lists and moves slave 3, with its
			// record count 9, down to index 1.
			Assert.True(_paramManage.DeleteMotor(1));
			Assert.Equal(new[] { 1, 3 }, _paramManage.AxisInfo.Select(a => a.SlaveAddress));
			Assert.Equal(3, _paramManage.GetMotorData(1, 2019));
			Assert.Equal(9, _paramManage.IoTableInfo[1].RecordNum);
			// Index 2 no longer exists once two axes remain, so this delete fails.
			Assert.False(_paramManage.DeleteMotor(2));

			// 主画面: 最後の軸の行の✖も、その軸の削除画面を開く
			var vm = new MainWindowVM(new MainWindow());
			// Opened is cleared first so the assertion sees the value set by this command.
			AxisDelete.Opened = null;
			vm.AxisSelected = 1;
			vm.AddDeleteExec.Execute(null);
			// AxisSelected 1 is the last row, and the delete screen opens for that axis index.
			Assert.Equal(1, AxisDelete.Opened);
		}
	}
}
