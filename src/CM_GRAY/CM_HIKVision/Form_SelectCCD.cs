/*
 * Lets the user assign a connected camera to each slot in Class_Par.m_ListPar: one drop-down per
 * slot lists every camera, preselected to the one whose serial number the slot already holds. On
 * OK the chosen serial numbers are written into the slots, saved to the XML file, and the dialog
 * ends with DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CL_CCDBasicDataType;

namespace CM_HIKVision
{
    /// <summary>
    /// 连接的相机多于相机位时，为每个相机位选择相机SN
    /// </summary>
    public class Form_SelectCCD : Form
    {
        List<Class_Camera> m_ListCamera;
        List<ComboBox> m_ListComboBox = new List<ComboBox>();

        public Form_SelectCCD(List<Class_Camera> listCamera)
        {
            m_ListCamera = listCamera;
            Text = "选择相机";
            Width = 360;
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            for (int i = 0; i < Class_Par.m_ListPar.Count; i++)
            {
                ComboBox comboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 300 };
                foreach (Class_Camera camera in listCamera)
                    comboBox.Items.Add(camera.m_chSerialNumber + "  " + camera.m_chModelName);
                // FindIndex gives -1 when the slot's serial number matches no connected camera,
                // which leaves the box unselected.
                comboBox.SelectedIndex = listCamera.FindIndex(camera => camera.m_chSerialNumber == Class_Par.m_ListPar[i].m_chSerialNumber);
                panel.Controls.Add(new Label { Text = "相机" + i.ToString(), AutoSize = true });
                panel.Controls.Add(comboBox);
                m_ListComboBox.Add(comboBox);
            }
            Button buttonOK = new Button { Text = "OK" };
            buttonOK.Click += ButtonOK_Click;
            panel.Controls.Add(buttonOK);
            Controls.Add(panel);
            AcceptButton = buttonOK;
        }

        private void ButtonOK_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < m_ListComboBox.Count; i++)
            {
                // An unselected box leaves the slot's serial number unchanged; a box index equals
                // the m_ListCamera index because items were added in list order.
                if (m_ListComboBox[i].SelectedIndex >= 0)
                    Class_Par.m_ListPar[i].m_chSerialNumber = m_ListCamera[m_ListComboBox[i].SelectedIndex].m_chSerialNumber;
            }
            Class_Par.SavePar();
            DialogResult = DialogResult.OK;
        }
    }
}
