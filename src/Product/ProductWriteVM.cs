/*
 * For the selected axis, runs a setup sequence on a background task. It adds a temporary copy of
 * the axis, writes parameters to it and flashes them, runs auto adjustment and resets the driver
 * between stages, then removes the copy. After that it writes the I/O table when needed, writes
 * and flashes the parameters on the real axis, and resets that axis. Progress from 0 to 100 and a
 * status message are exposed as bound properties. RunFlag marks an active run, and the same
 * command either starts a run or cancels it. Each write step stops the sequence when it fails or
 * when RunFlag has been cleared.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;

using log4net;

using MotorSupport.Comm;
using MotorSupport.Common;
using MotorSupport.Param;
using MotorSupport.ViewModel;

namespace MotorSupport.Product
{
	public class ProductWriteVM : ViewModelBase
	{
		/// <summary>
		/// ステータス表示
		/// </summary>
		private enum ProductWrite_ShowStatus
		{
			Initilize = 0,
			ParamWrite,
			ParamWriteError,
			IoTableWrite,
			IoTableWriteError,
			AutoAdjustment,
			AutoAdujstmentError,
			CommError,
			Cancel,
			AllSuccess
		}

		/// <summary>
		/// Pause in milliseconds after each progress update.
		/// </summary>
		private static readonly int WaitTime = 50;

		public ICommand Buttom_Write { get; private set; }
		public ObservableCollection<ParamManage_AxisItem> AxisSource { get; private set; }
		/// <summary>
		/// Stays -1 until the constructor selects the first axis.
		/// </summary>
		private int _axisSelected = -1;
		public int AxisSelected
		{
			get
			{
				return _axisSelected;
			}
			set
			{
				// Changing the selection resets the status message and progress to their initial
				// state.
				bool changed = SetProperty(ref _axisSelected, value);
				if (changed)
				{
					// リスト変更により初期化
					ShowStatus_Init();
				}
			}
		}

		/// <summary>
		/// The axis captured when a run starts, so that changing the selection afterwards does not
		/// affect which axis the sequence writes to.
		/// </summary>
		private int _axis;
		private bool _runFlag = false;
		public bool RunFlag { get { return _runFlag; } private set { SetProperty(ref _runFlag, value); } }

		private int _writeProgress = 0;
		public int WriteProgress { get { return _writeProgress; } private set { SetProperty(ref _writeProgress, value); } }

		private string _writeMsg;
		public string WriteMsg { get { return _writeMsg; } private set { SetProperty(ref _writeMsg, value); } }

		private readonly CommManage _commManage = CommManage.GetInstance();
		private readonly ParamManage _paramManage = ParamManage.GetInstance();

		public ProductWriteVM()
		{
			Buttom_Write = CreateCommand((o) => this.ProductWrite());

			// コンボボックス設定
			AxisSource = _paramManage.GetAxisItems();
			// AxisSource must contain at least one item; the first item's Id becomes the initial
			// selection.
			AxisSelected = AxisSource[0].Id;

			ShowStatus_Init();
		}

		// ---- ----
		// ボタン押下

		/// <summary>動作開始/中止</summary>
		private void ProductWrite()
		{
			// 動作中止
			if (RunFlag)
			{
				// Pressing again during a run clears RunFlag first, so the sequence stops at its
				// next check and reports Cancel. The current communication is then cancelled, and
				// the caller waits 300 ms.
				RunFlag = false;

				// 通信中止
				_commManage.CommandActionCancel();
				System.Threading.Thread.Sleep(300);
				return;
			}

			// 動作開始
			ShowStatus_Init();
			RunFlag = true;
			_axis = AxisSelected;

			// The axis must pass the pre-action check with the servo off; if it fails, the run is
			// reported as a communication error and never starts.
			bool checkResult = AlarmManage.GetInstance().Check_ActionBefore(_axis,
					AlarmManage_CheckBasic.AutoAdjustment,
					AlarmManage_CheckMode.Non,
					AlarmManage_CheckServo.ServoOff);
			if (!checkResult)
			{
				ShowStatus(ProductWrite_ShowStatus.CommError);
				RunFlag = false;
				return;
			}

			// The sequence runs off the calling thread, so its status and progress updates come
			// from the worker thread.
			Task.Run(() => ProductWrite_Sequence());
		}

		/// <summary>フル製品化シーケンス</summary>
		private void ProductWrite_Sequence()
		{
			ShowStatus(ProductWrite_ShowStatus.ParamWrite);

			ShowStatus_Progress(5);
			System.Threading.Thread.Sleep(WaitTime);

			// 仮アドレス設定
			int axisCopy = AddAxisTemp(_axis);
			if (axisCopy < 0)
			{
				ShowStatus(ProductWrite_ShowStatus.ParamWriteError);
				RunFlag = false;
				return;
			}

			ShowStatus_Progress(10);
			System.Threading.Thread.Sleep(WaitTime);

			CommAreaRw commAreaRw = new CommAreaRw(axisCopy);
			CommManage_Result result;

			// RAM展開用のパラメータ書き込み
			result = commAreaRw.ProductParam_BeforeWrite();
			// Once the temporary axis exists, every checked failure deletes it before returning,
			// so it does not stay in AxisInfo.
			if (CheckSequenceStop(result))
			{
				DeleteAxisTemp(axisCopy);
				ShowStatus(ProductWrite_ShowStatus.ParamWriteError);
				RunFlag = false;
				return;
			}

			ShowStatus_Progress(15);
			System.Threading.Thread.Sleep(WaitTime);

			// 仮アドレスに対してパラメータをコピー
			result = commAreaRw.WriteNormal();
			if (CheckSequenceStop(result))
			{
				DeleteAxisTemp(axisCopy);
				ShowStatus(ProductWrite_ShowStatus.ParamWriteError);
				RunFlag = false;
				return;
			}

			ShowStatus_Progress(20);
			System.Threading.Thread.Sleep(WaitTime);

			result = commAreaRw.WriteFlash();
			if (CheckSequenceStop(result))
			{
				DeleteAxisTemp(axisCopy);
				ShowStatus(ProductWrite_ShowStatus.ParamWriteError);
				RunFlag = false;
				return;
			}

			ShowStatus_Progress(25);
			System.Threading.Thread.Sleep(WaitTime);

			// The result of the driver reset is not checked.
			_commManage.DriverReset(axisCopy);

			ShowStatus_Progress(30);
			System.Threading.Thread.Sleep(WaitTime);

			// ---- ---- ----
			// レゾ位置情報（内蔵エンコーダ）整定

			ShowStatus(ProductWrite_ShowStatus.AutoAdjustment);

			ShowStatus_Progress(35);
			System.Threading.Thread.Sleep(WaitTime);

			result = commAreaRw.ProductAutoAdjustment_BeforeWrite();
			if (CheckSequenceStop(result))
			{
				DeleteAxisTemp(axisCopy);
				ShowStatus(ProductWrite_ShowStatus.AutoAdujstmentError);
				RunFlag = false;
				return;
			}

			ShowStatus_Progress(40);
			System.Threading.Thread.Sleep(WaitTime);

			result = commAreaRw.ProductAutoAdjustment(6);
			if (CheckSequenceStop(result))
			{
				DeleteAxisTemp(axisCopy);
				ShowStatus(ProductWrite_ShowStatus.AutoAdujstmentError);
				RunFlag = false;
				return;
			}

			ShowStatus_Progress(45);
			System.Threading.Thread.Sleep(WaitTime);

			_commManage.DriverReset(axisCopy);

			// ---- ---- ----

			ShowStatus_Progress(60);
			System.Threading.Thread.Sleep(WaitTime);

			// 仮アドレス削除
			DeleteAxisTemp(axisCopy);

			ShowStatus_Progress(65);
			System.Threading.Thread.Sleep(WaitTime);

			// I/O指令運転
			if (_paramManage.GetMotorData(_axis, 2080) == 2)
			{
				ShowStatus(ProductWrite_ShowStatus.IoTableWrite);

				ShowStatus_Progress(70);
				System.Threading.Thread.Sleep(WaitTime);

				result = CommWrite_IoTable(_axis);
				if (CheckSequenceStop(result))
				{
					ShowStatus(ProductWrite_ShowStatus.IoTableWriteError);
					RunFlag = false;
					return;
				}
			}

			ShowStatus_Progress(75);
			System.Threading.Thread.Sleep(WaitTime);

			// 本アドレスに対してパラメータ書き込み
			ShowStatus(ProductWrite_ShowStatus.ParamWrite);

			ShowStatus_Progress(80);
			System.Threading.Thread.Sleep(WaitTime);

			// From here on, all writes go to the real axis rather than the copy.
			commAreaRw = new CommAreaRw(_axis);

			result = commAreaRw.WriteNormal();
			if (CheckSequenceStop(result))
			{
				ShowStatus(ProductWrite_ShowStatus.ParamWriteError);
				RunFlag = false;
				return;
			}

			ShowStatus_Progress(85);
			System.Threading.Thread.Sleep(WaitTime);

			result = commAreaRw.ProductParam_AfterWrite();
			if (CheckSequenceStop(result))
			{
				ShowStatus(ProductWrite_ShowStatus.ParamWriteError);
				RunFlag = false;
				return;
			}

			ShowStatus_Progress(90);
			System.Threading.Thread.Sleep(WaitTime);

			result = commAreaRw.WriteFlash();
			if (CheckSequenceStop(result))
			{
				ShowStatus(ProductWrite_ShowStatus.ParamWriteError);
				RunFlag = false;
				return;
			}

			ShowStatus_Progress(95);
			System.Threading.Thread.Sleep(WaitTime);

			_commManage.DriverReset(_axis);

			// おわり
			ShowStatus(ProductWrite_ShowStatus.AllSuccess);
			RunFlag = false;
			ShowStatus_Progress(100);
		}

		private bool CheckSequenceStop(CommManage_Result result)
		{
			// A cleared RunFlag counts as a stop even when the step itself succeeded; this is how
			// a cancel takes effect between steps.
			if (!RunFlag)
			{
				return true;
			}
			if (result != CommManage_Result.Success)
			{
				return true;
			}
			return false;
		}

		/// <summary>I/Oユニットテーブル設定</summary>
		private CommManage_Result CommWrite_IoTable(int axis)
		{
			// The I/O table entry for the real axis is converted into write data and sent through
			// WriteExtra with the fixed argument 3.
			CommManage_RwParameter[] data = _commManage.FromIoTable_ToCommData(axis, _paramManage.IoTableInfo[axis]);
			CommAreaRw commAreaRw = new CommAreaRw(axis);
			return commAreaRw.WriteExtra(3, data);
		}

		/// <summary>軸追加</summary>
		private int AddAxisTemp(int axisCopy)
		{
			AxisParam param = _paramManage.AxisInfo[axisCopy];
			bool addResult = _paramManage.AddMotor(param.MotorName, param.BoardName, param.SlaveAddress, param.ShowName, param.MachineryType);
			if (!addResult)
			{
				return -1;
			}
			// 追加した軸を含んだ番号
			int axisNew = _paramManage.AxisInfo.Count - 1;
			return axisNew;
		}

		/// <summary>仮アドレス削除</summary>
		private void DeleteAxisTemp(int axis)
		{
			_paramManage.DeleteMotor(axis);
		}

		// ---- ----

		/// <summary>表示更新</summary>
		private void ShowStatus(ProductWrite_ShowStatus status)
		{
			// When no run is active, any status other than Initilize is shown as Cancel, so errors
			// reported after a cancel appear as a cancel.
			if (!RunFlag &&
				status != ProductWrite_ShowStatus.Initilize)
			{
				status = ProductWrite_ShowStatus.Cancel;
			}

			switch (status)
			{
				case ProductWrite_ShowStatus.Initilize:
					{
						WriteMsg = "ステータス :  -";
					}
					break;
				case ProductWrite_ShowStatus.ParamWrite:
					{
						WriteMsg = "ステータス :  パラメータ書き込み";
					}
					break;
				case ProductWrite_ShowStatus.ParamWriteError:
					{
						WriteMsg = "ステータス :  パラメータ書き込み 失敗";
					}
					break;
				case ProductWrite_ShowStatus.IoTableWrite:
					{
						WriteMsg = "ステータス :  I/O指令運転データ書き込み";
					}
					break;
				case ProductWrite_ShowStatus.IoTableWriteError:
					{
						WriteMsg = "ステータス :  I/O指令運転データ書き込み 失敗";
					}
					break;
				case ProductWrite_ShowStatus.AutoAdjustment:
					{
						WriteMsg = "ステータス :  レゾルバ位置情報設定";
					}
					break;
				case ProductWrite_ShowStatus.AutoAdujstmentError:
					{
						WriteMsg = "ステータス :  レゾルバ位置情報設定 失敗";
					}
					break;
				case ProductWrite_ShowStatus.CommError:
					{
						WriteMsg = "ステータス :  通信エラー";
					}
					break;
				case ProductWrite_ShowStatus.Cancel:
					{
						WriteMsg = "ステータス :  中止";
					}
					break;
				case ProductWrite_ShowStatus.AllSuccess:
					{
						WriteMsg = "ステータス :  成功";
					}
					break;
				default:
					{
						// Can only be reached by a value outside the enum; it is logged and the
						// message stays unchanged.
						ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
						log.Error("case文の異常");
					}
					break;
			}
		}

		/// <summary>経過表示</summary>
		private void ShowStatus_Progress(int progress)
		{
			WriteProgress = progress;
		}

		/// <summary>初期状態</summary>
		private void ShowStatus_Init()
		{
			// Sets the message to its initial text and the progress to 0.
			ShowStatus(ProductWrite_ShowStatus.Initilize);
			ShowStatus_Progress(0);
		}
	}
}
