using System;

namespace com.dormetro.general_lib
{
    /// <summary>
    /// Update check for the annotation application. Nothing in the program invokes the settings
    /// window's updateItem_isSelect, so this path never runs; it holds only what MainWindow calls.
    /// </summary>
    public static class DORMETRO_MISC
    {
        public static Action<object> downloadComplete;
        public static Action<object> downloadProgress;

        public static void appHaveNewerVersion_2(object appName)
        {
        }
    }
}
