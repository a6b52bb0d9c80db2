/*
 * Shows time-stamped text lines in one shared window, recreated on next access once it has been
 * disposed.
 */
using System;
using System.Windows.Forms;

namespace FormTextShow
{
    /// <summary>
    /// 输出窗口：一行一条，最新在最后
    /// </summary>
    public class Form_Output : Form
    {
        static Form_Output _instance;

        public static Form_Output Instance
        {
            get
            {
                if (_instance == null || _instance.IsDisposed) _instance = new Form_Output();
                return _instance;
            }
        }

        readonly ListBox m_ListBoxText = new ListBox { Dock = DockStyle.Fill };

        public Form_Output()
        {
            Text = "Output";
            Controls.Add(m_ListBoxText);
        }

        public void ShowTexts(string text)
        {
            // Calls from other threads are queued to the UI thread with BeginInvoke and return at
            // once, without waiting for the line to appear.
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(ShowTexts), text);
                return;
            }
            m_ListBoxText.Items.Add(DateTime.Now.ToString("HH:mm:ss ") + text);
            // Scrolls so the newest line is visible.
            m_ListBoxText.TopIndex = m_ListBoxText.Items.Count - 1;
        }
    }
}
