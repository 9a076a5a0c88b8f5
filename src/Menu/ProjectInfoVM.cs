/*
 * Backs the project menu: new, open, save and save-as, each reporting its outcome in ActionMsg.
 * Every action goes through the ParamManage singleton. New and open first close every managed
 * window. New, open and save-as finish in UpdateProjectSequence, which records the path in
 * ParamManage and here and then refreshes the main window's axes. Whenever the path changes, the
 * ProjectFilePath setter recomputes ProjectEnable from CheckProject.
 */
using MotorSupport.Common;
using MotorSupport.Param;
using MotorSupport.ViewModel;
using Microsoft.Win32;
using System;
using System.Windows.Input;


namespace MotorSupport.Menu
{
    public class ProjectInfoVM: ViewModelBase
    {
        public ICommand Button_New { get; private set; }
        public ICommand Button_Load { get; private set; }
        public ICommand Button_Save { get; private set; }
        public ICommand Button_SaveNew { get; private set; }

        public string ActionMsg
        {
            get => _actionMsg;
            private set => SetProperty(ref _actionMsg, value);
        }
        public string ProjectFilePath
        {
            get => _projectFilePath;
            private set
            {
                // When SetProperty returns false, ProjectEnable is left as it was; otherwise it is
                // re-read from ParamManage.
                if(!SetProperty(ref _projectFilePath, value))return;
                this.ProjectEnable = _paramManage.CheckProject();
            }
        }
        public bool ProjectEnable
        {
            get => _projectEnable;
            private set => SetProperty(ref _projectEnable, value);
        }

        private string _actionMsg = "-";
        private string _projectFilePath;
        private bool _projectEnable = false;

        /// <summary>
        /// The dialogs are static, so they are shared by every instance and a file chosen once
        /// stays the default next time.
        /// </summary>
        private static readonly SaveFileDialog _projectNewDialog
            = new SaveFileDialog()
            {
                Title = "新規プロジェクトの作成",
                FileName = "project.hrprj",
                Filter = "プロジェクトファイル|*.hrprj",
                FilterIndex = 1
            };
        private static readonly OpenFileDialog _projectLoadDialog
            = new OpenFileDialog()
            {
                Title = "プロジェクトを開く",
                FileName = "project.hrprj",
                Filter = "プロジェクトファイル|*.hrprj",
                FilterIndex = 1
            };
        private static readonly SaveFileDialog _projectSaveNew
            = new SaveFileDialog()
            {
                Title = "別名でプロジェクトを保存",
                FileName = "project.hrprj",
                Filter = "プロジェクトファイル|*.hrprj",
                FilterIndex = 1
            };

        /// <summary>
        /// Field initializers run before the constructor body, so _paramManage already exists when
        /// the constructor assigns ProjectFilePath and its setter calls CheckProject.
        /// </summary>
        private readonly ParamManage _paramManage = ParamManage.GetInstance();


        public ProjectInfoVM()
        {
            this.Button_New = this.CreateCommand( v => { this.NewProject(); });
            this.Button_Load = this.CreateCommand(v => { this.LoadProject(); });
            this.Button_Save = this.CreateCommand(v =>{ this.SaveProject(); });
            this.Button_SaveNew = this.CreateCommand(v =>{ this.SaveNewProject(); });

            this.ActionMsg = "-";
            // Assigning through the property rather than the field runs the setter, so
            // ProjectEnable follows CheckProject whenever the stored path differs from the field's
            // starting value.
            this.ProjectFilePath = _paramManage.ProjectFilePath;
        }

        public void NewProject()
        {
            // The confirmation appears only when CheckProject reports an existing project. Any
            // answer other than OK, including closing the box, aborts before the file dialog
            // opens.
            if (_paramManage.CheckProject())
            {
                string title = "新規プロジェクトの作成";
                string message = "新規プロジェクトを作成します。" + System.Environment.NewLine + "既存プロジェクトは破棄されますのでご注意ください。";
                System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show(message, title,
                                   System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Asterisk, System.Windows.MessageBoxResult.OK);
                if (result != System.Windows.MessageBoxResult.OK)
                {
                    this.ActionMsg = "新規作成 - キャンセル"; 
                    return;
                }

            }
                                   
            //ダイアログ表示
            bool? result2 = _projectNewDialog.ShowDialog();
            // ShowDialog returns bool?, so both false and null count as cancel.
            if (!(result2 == true))
            {
                //キャンセルなら何もしない
                this.ActionMsg = "新規作成 - キャンセル";
                return;
            }

            //プロジェクトを新規作成して保存先を更新
            string filePath = _projectNewDialog.FileName;
            WindowManage windowManage = WindowManage.GetInstance();
            // Windows are closed, then InitProject resets the parameters, and only then is the
            // fresh project written to the chosen file.
            windowManage.CloseAll();
            _paramManage.InitProject();
            bool isSucceeded = _paramManage.SaveProject(filePath);
            // On failure this returns before UpdateProjectSequence, so the recorded project path
            // stays unchanged.
            if (!isSucceeded)
            {
                this.ActionMsg = "新規作成 - ファイル保存の失敗";
                return;
            }
            this.UpdateProjectSequence(filePath);

            this.ActionMsg = "新規作成 - 成功";
        }

        public void LoadProject()
        {
            //ダイアログ表示
            bool? result = _projectLoadDialog.ShowDialog();

            if (!(result == true))
            {
                this.ActionMsg = "開く - キャンセル";
                return;
            }

            //プロジェクトを読み込んで保存先を更新
            string filePath = _projectLoadDialog.FileName;
            WindowManage windowManage = WindowManage.GetInstance();
            // Windows are closed before LoadProject replaces the parameters they display.
            windowManage.CloseAll();

            bool isSucceeded = _paramManage.LoadProject(filePath);
            if (!isSucceeded)
            {
                this.ActionMsg = "開く - ファイル取り込みの失敗";
                return;
            }
            this.UpdateProjectSequence(filePath);

            this.ActionMsg = "開く - 成功";
            // Auto-sync is told about the load only after a successful load and after the path and
            // main window have been updated.
            ParamAutoSync.GetInstance().ProjectLoad(true);

        }

        /// <summary>
        /// Writes to the current ProjectFilePath without any dialog. FixMotorInfo runs only after
        /// the file was written.
        /// </summary>
        public void SaveProject()
        {
            //保存ファイル確認
            string filePath = this.ProjectFilePath;

            bool isSucceeded = _paramManage.SaveProject(filePath);
            if (!isSucceeded)
            {
                this.ActionMsg = "保存 - ファイル保存の失敗";
                return;
            }
            // モータパラメータをプロジェクトに保存
            for(int axisId = 0; axisId < _paramManage.AxisInfo.Count; axisId++)
            {
                // The loop index is passed as the axis id, which treats axis ids as positions 0 to
                // Count-1 of AxisInfo.
                _paramManage.FixMotorInfo(axisId);
            }
            this.ActionMsg = "保存 - 成功";
        }
        /// <summary>
        /// Unlike NewProject, this neither closes windows nor reinitializes. It writes the current
        /// parameters to a new file, fixes each axis's motor info, and only then switches the
        /// project path to that file.
        /// </summary>
        public void SaveNewProject()
        {
            //ダイアログ表示
            bool? result = _projectSaveNew.ShowDialog();

            if (!(result == true))
            {
                this.ActionMsg = "別名で保存 - キャンセル";
                return;
            }

            string filePath = _projectSaveNew.FileName;

            //保存
            bool isSucceeded = _paramManage.SaveProject(filePath);
            if (!isSucceeded)
            {
                this.ActionMsg = "別名で保存 - ファイル保存の失敗";
                return;
            }

            // モータパラメータをプロジェクトに保存
            for (int axisId = 0; axisId < _paramManage.AxisInfo.Count; axisId++)
            {
                _paramManage.FixMotorInfo(axisId);
            }
            this.UpdateProjectSequence(filePath);
            this.ActionMsg = "別名で保存 - 成功";
        }

        private void UpdateProjectSequence(string filePath)
        {
            // ParamManage's path is set first, because the property setter below calls
            // CheckProject to recompute ProjectEnable.
            _paramManage.ProjectFilePath = filePath;
            this.ProjectFilePath = filePath;
            WindowManage manage = WindowManage.GetInstance();
            manage.MainWindow_UpdateAxis();
        }
    }
}
