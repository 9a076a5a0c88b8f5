/*
 * Maps a help topic to an HTML page under the Helpdocs folder next to the executable, and opens it
 * with the shell's default handler. ShowHelp looks up the table entry for the topic, joins the
 * base directory, folder and relative file name, and launches the result. A topic with no entry is
 * only logged as an error.
 */
using log4net;
using System.Reflection;
using System;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Linq;


namespace MotorSupport.Help
{
    static class HelpView
    {
        private static readonly string _programPath = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string _helpFolder = "Helpdocs";

        /// <summary>
        /// Entries are matched with FirstOrDefault, so if an index appeared twice only its first
        /// entry could ever be opened; relative paths use backslashes to match the separator added
        /// in ShowHelp.
        /// </summary>
        private static readonly ObservableCollection<HelpPDF> _helpPDF 
            = new ObservableCollection<HelpPDF>()
            {
                new HelpPDF()   {index = PdfIndex.InertiaEstimation     , fileename = "inertia_estimation\\inertia_estimation.html"},
                new HelpPDF()   {index = PdfIndex.ServoAdjustment       , fileename = "servo_adjustment\\servo_adjustment.html"},                                              
                new HelpPDF()   {index = PdfIndex.PtpTestOperation      , fileename = "ptp_test_operation\\ptp_test_operation.html"},
                new HelpPDF()   {index = PdfIndex.PtpBlockOperation     , fileename = "ptp_block_operation\\ptp_block_operation.html"},
                new HelpPDF()   {index = PdfIndex.WaveformViwer         , fileename = "waveform_display\\waveform_display.html"}
            };

        public static void ShowHelp(PdfIndex index)
        {
            HelpPDF target = _helpPDF.FirstOrDefault(t => t.index == index);

            if (target != null)
            {
                string fileName = target.fileename;
                // Plain concatenation relies on BaseDirectory ending with a separator: a base of
                // C:\App\ gives C:\App\Helpdocs\servo_adjustment\servo_adjustment.html.
                string path = _programPath + _helpFolder + @"\" + fileName;
                // UseShellExecute lets the OS choose the program associated with .html; without
                // it, starting a document path fails on .NET Core.
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
            else
            {//見つからないときエラーメッセージ
                ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                log.Error("Not found PDF file");
            }
        }
    }

    public class HelpPDF
    {
        public PdfIndex index { get; set; }
        public string fileename { get; set; }
    }
}
