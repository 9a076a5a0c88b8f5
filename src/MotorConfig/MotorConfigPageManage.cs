/*
 * Shared navigation state for the setting pages. mainWin must be assigned before any view model
 * navigates, and PageList holds the pages in order (top, motor, mechanism, direction and position,
 * writing) at indexes 0 to 4.
 */
using System;
using System.Collections.Generic;

namespace MotorSupport.MotorConfig
{
    internal static class MotorConfigPageManage
    {
        // ConfigPageの参照
        public static MotorConfigMain mainWin;

        // ページリスト
        public static List<Uri> PageList = new List<Uri>
        {
            new Uri("MotorConfig/MotorConfigPageTop.xaml", UriKind.Relative),
            new Uri("MotorConfig/MotorConfigMotorSetting.xaml", UriKind.Relative),
            new Uri("MotorConfig/MotorConfigMechanismSetting.xaml", UriKind.Relative),
            new Uri("MotorConfig/MotorConfigDirectionPositionSetting.xaml", UriKind.Relative),
            new Uri("MotorConfig/MotorConfigWriting.xaml", UriKind.Relative)
        };
    }
}
