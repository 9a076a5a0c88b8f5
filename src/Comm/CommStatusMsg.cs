/*
 * Builds status-line text for an action: Start records the action name and restarts a stopwatch,
 * and Stop or StopComm returns the result text, with the elapsed milliseconds when Start asked for
 * them. Stop depends on the values set by the latest Start call.
 */
using System.Diagnostics;

namespace MotorSupport.Comm
{
    internal class CommStatusMsg
    {
        private readonly Stopwatch _stopWatch;
        private string _actionMsg;
        private bool _displayTime;

        public CommStatusMsg()
        {
            _stopWatch = new Stopwatch();
        }

        public string Start(string actionMsg, bool displayTime = true)
        {
            _actionMsg = actionMsg;
            _displayTime = displayTime;
            _stopWatch.Restart();
            return "[" + _actionMsg +  "]  Run...";
        }

        public string Stop(string msg)
        {
            _stopWatch.Stop();

            if (_displayTime)
            {
                // For example Start("Read") followed by Stop("Success") after 12 ms gives "[Read]
                // Success    (12 ms)".
                return string.Format("[{0}]  {1}    ({2} ms)", _actionMsg, msg, _stopWatch.ElapsedMilliseconds);
            }
            else
            {
                return "[" + _actionMsg +  "]  " + msg;
            }
        }

        public string StopComm(CommManage_Result result)
        {
            // The result enum's name becomes the message text, such as "Success" or "Cancel".
            return Stop(result.ToString());
        }
    }
}
