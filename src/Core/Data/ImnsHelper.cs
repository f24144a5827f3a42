using System;
using System.Windows.Forms;

namespace IS.DaldeNia.Core.Data
{
    public static class ImnsHelper
    {
        /// <summary>
        /// With isLogTxt the message is added to result as a line of the error log; otherwise it is
        /// shown to the user.
        /// </summary>
        public static void LogOrShowException(bool isLogTxt, string message, ref string result)
        {
            if (isLogTxt)
                result += message + Environment.NewLine;
            else
                MessageBox.Show(message, "Экспорт в ФНС", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
