/*
 * Plain data record for one displayed row: address, item name, unit and numeric value, with no
 * change notification.
 */
using System.Runtime.CompilerServices;
using Microsoft.Win32;

using MotorSupport.ViewModel;
using MotorSupport.Param;


namespace MotorSupport.ZalvaFen
{
    public class ViewData
    {
        public int Address { get; set; }
        public string Item { get; set; }
        public string Unit { get; set; }
        public double Data { get; set; }
    }
}
