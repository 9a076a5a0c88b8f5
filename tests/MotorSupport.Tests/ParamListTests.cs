/*
 * Exercises the parameter list view model against the drive held by the shared DriveFixture on
 * slave 11. It covers reading all rows or the selected row, writing edited or all values, flash
 * save, CSV export and import, and initialisation, then a refused initialise and a closed port.
 * Each command is checked on both sides, ParamManage's MotorInfo and the drive's registers. Values
 * differ between the two sides, so a read or write that touched the wrong address would show. The
 * "drive" collection keeps these tests from running alongside the other fixture users.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Microsoft.Win32;
using MotorSupport.Comm;
using MotorSupport.Common;
using MotorSupport.Display;
using MotorSupport.Param;
using Xunit;

namespace MotorSupport.Tests
{
	/// <summary>
	/// ParamList: read all / selected, edit, write selected / all, flash save, initialise, CSV.
	/// </summary>
	[Collection("drive")]
	public class ParamListTests : IDisposable
	{
		private const int Slave = 11;
		private readonly DriveFixture _fx;
		private readonly ParamManage _paramManage = ParamManage.GetInstance();
		private readonly string _dir = Directory.CreateTempSubdirectory("motorsupport-paramlist").FullName;

		public ParamListTests(DriveFixture fx)
		{
			_fx = fx;
			// InitProject clears axes left by other tests, so MotorInfo[0] below is the axis this
			// test adds.
			_paramManage.InitProject();
			MessageBox.Shown.Clear();
			MessageBox.Answer = MessageBoxResult.Yes;
			FileDialog.Next.Clear();
		}

		/// <summary>
		/// Tests here set OK or Cancel, and restoring Yes keeps later tests from inheriting that
		/// answer.
		/// </summary>
		public void Dispose() => MessageBox.Answer = MessageBoxResult.Yes;

		[Fact]
		public void ReadEditWriteFlashInitialiseAndCsvRoundTrip()
		{
			var drive = _fx.Drive;
			DriveFixture.AddAxis(Slave);
			var vm = new ParamListVM();
			var info = _paramManage.MotorInfo[0];

			// 全データ読み込み
			drive.SetRegister(Slave, 2006, 640);
			drive.SetFloat(Slave, 2218, 2.5f);
			vm.Menu_ReadAll.Execute(null);
			Assert.Contains("Success", vm.StatusMessage);
			// This test never sets 2001, so 3.0 is the value the drive already holds for it.
			Assert.Equal((640, 2.5, 3.0), (info[2006].Data, info[2218].Data, info[2001].Data));

			// 選択行だけ読む
			vm.CategorySelected = "all";
			drive.SetRegister(Slave, 2006, 641);
			drive.SetRegister(Slave, 2001, 2);
			vm.ListSelectedItem = vm.ParamList.Single(p => p.Address == 2006);
			vm.Menu_ReadSelect.Execute(null);
			// The drive's 2001 was changed to 2 but MotorInfo still has 3, which shows only the
			// selected 2006 row was read.
			Assert.Equal((641, 3.0), (info[2006].Data, info[2001].Data));

			// グリッドで編集した行だけ書く
			vm.ParamList.Single(p => p.Address == 2006).Data = 700;
			vm.Menu_WriteSelect.Execute(null);
			// The drive's 2001 still reads 2, so the unedited row was not written, and the write
			// clears the change flag.
			Assert.Equal((700, 2), (drive.GetRegister(Slave, 2006), drive.GetRegister(Slave, 2001)));
			Assert.False(info[2006].IsDataChange);

			// 全データ書き込みは ParamManage の値を全部送る
			info[2218].Data = 4.5;
			vm.Menu_WriteAll.Execute(null);
			// 2001 goes back to 3, the MotorInfo value, over the 2 left on the drive.
			Assert.Equal((4.5f, 3), (drive.GetFloat(Slave, 2218), drive.GetRegister(Slave, 2001)));

			// Flash 保存（指令 15）
			drive.SetCoil(Slave, 15, true);
			vm.Menu_SaveFlash.Execute(null);
			// Coil 15 is preset true, so reading false afterwards shows the save command reached
			// it.
			Assert.False(drive.GetCoil(Slave, 15));
			Assert.Contains("Success", vm.StatusMessage);

			// CSV：書き出して値を崩し、読み戻す
			string csv = Path.Combine(_dir, "param.csv");
			FileDialog.Next.Enqueue(csv);
			vm.Menu_FileExport.Execute(null);
			info[2006].Data = 1;
			info[2218].Data = 9;
			FileDialog.Next.Enqueue(csv);
			vm.Menu_FileImport.Execute(null);
			// Import brings back the exported 700 and 4.5 over the values set to 1 and 9.
			Assert.Equal((700, 4.5), (info[2006].Data, info[2218].Data));

			// 初期化：特殊データ 1-3 と既定値を書き、Flash 保存・リセット後に読み直す
			drive.SetRegister(Slave, 2006, 777);
			drive.SetSpecial(Slave, 1, 3, 0);
			drive.SetSpecial(Slave, 3, 0, 0);
			MessageBox.Answer = MessageBoxResult.OK;
			vm.Menu_ParamInit.Execute(null);
			// Initialise replaces the 777 on the drive with 500 and MotorInfo shows the same
			// value. Special data 1 index 3 and 3 index 0 go from 0 to 8 and 10.
			Assert.Equal((500, 500.0), (drive.GetRegister(Slave, 2006), info[2006].Data));
			Assert.Equal((8, 10), (drive.GetSpecial(Slave, 1, 3), drive.GetSpecial(Slave, 3, 0)));
			Assert.Equal("サーボドライバの初期化が完了しました。", MessageBox.Shown.Last());
			Assert.Contains("Success", vm.StatusMessage);
		}

		[Fact]
		public void ClosedPortAndRefusedInitialiseLeaveTheDriveAlone()
		{
			var drive = _fx.Drive;
			DriveFixture.AddAxis(Slave);
			var vm = new ParamListVM();
			drive.SetRegister(Slave, 2006, 612);

			// 初期化の確認で取り消すと何も書かない
			MessageBox.Answer = MessageBoxResult.Cancel;
			vm.Menu_ParamInit.Execute(null);
			Assert.Contains("Cancel", vm.StatusMessage);
			Assert.Equal(612, drive.GetRegister(Slave, 2006));

			// ポートが閉じていれば警報を出し、結果は ErrorClosed
			_fx.WhileClosed(() =>
			{
				// The alarm counter must rise by exactly one for the failed write-all.
				int shown = WindowManage.GetInstance().ShowAlermCount;
				vm.Menu_WriteAll.Execute(null);
				Assert.Contains("ErrorClosed", vm.StatusMessage);
				Assert.Equal(shown + 1, WindowManage.GetInstance().ShowAlermCount);
			});
			Assert.Equal(612, drive.GetRegister(Slave, 2006));
		}
	}

	/// <summary>
	/// MessageList: the path MainWindow's handler builds is the shipped PDF beside the program.
	/// </summary>
	public class MessageListTests
	{
		[Fact]
		public void HandlerPathIsTheShippedPdf()
		{
			// MainWindow.Button_Click_MessageList と同じ組み立て（Windows では \ が区切り）
			string filePath = AppDomain.CurrentDomain.BaseDirectory + @"\Pdf\MessageList.pdf";
			// Replacing backslashes with the platform separator lets the same check run where /
			// separates paths. The first five bytes then confirm a PDF header.
			string path = filePath.Replace('\\', Path.DirectorySeparatorChar);
			Assert.True(File.Exists(path));
			Assert.StartsWith("%PDF-", Encoding.ASCII.GetString(File.ReadAllBytes(path), 0, 5));
		}
	}
}
