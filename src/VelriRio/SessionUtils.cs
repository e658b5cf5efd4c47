namespace VelriRio {
    public static class SessionUtils {
        /// <summary>
        /// Whole seconds as "m:ss", e.g. 75.4 gives "1:15".
        /// </summary>
        public static string getLengthFormatted(float seconds) {
            int totalSeconds = (int)seconds;
            return (totalSeconds / 60) + ":" + (totalSeconds % 60).ToString("00");
        }
    }
}
