/*
 * Gives view models property-change notification and delegate-backed commands. SetProperty stores
 * a value and raises PropertyChanged only when the value differs. CreateCommand wraps an execute
 * delegate and an optional canExecute delegate in a private ICommand.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace MotorSupport.ViewModel
{
	/// <summary>
	/// ビューモデルの基底クラス
	/// </summary>
	public class ViewModelBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/** @brief 値を設定し、変化した時だけ通知する（変化なしは false） */
		protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			// The static Equals also compares nulls and boxed values, so setting null over null
			// sends no notice.
			if (Equals(field, value))
			{
				return false;
			}
			// The field is stored before the notice goes out, so handlers that read the property
			// see the new value.
			field = value;
			OnPropertyChanged(propertyName);
			return true;
		}

		/** @brief プロパティ変更を通知する */
		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			// With no subscribers nothing happens; CallerMemberName fills in the calling
			// property's name.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/** @brief コマンドを作る */
		protected ICommand CreateCommand(Action<object> execute, Func<object, bool> canExecute = null)
		{
			return new DelegateCommand(execute, canExecute);
		}

		/// <summary>
		/// デリゲートを実行するコマンド
		/// </summary>
		private class DelegateCommand : ICommand
		{
			private readonly Action<object> _execute;
			private readonly Func<object, bool> _canExecute;

			public DelegateCommand(Action<object> execute, Func<object, bool> canExecute)
			{
				_execute = execute;
				_canExecute = canExecute;
			}

			/// <summary>
			/// Handlers added here are not kept and the event is never raised.
			/// </summary>
			public event EventHandler CanExecuteChanged { add { } remove { } }

			/// <summary>
			/// A missing canExecute means the command is always executable.
			/// </summary>
			public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

			public void Execute(object parameter) => _execute(parameter);
		}
	}
}
