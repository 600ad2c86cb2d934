/*
 * Lets the user pick the tara row for portion, box and pallet, and stores each choice straight
 * into the shared Project. BuildLayout always adds the portion button, adds the box button only
 * when boxes are enabled, and adds the pallet button only when both boxes and containers are
 * enabled. One click handler tells the buttons apart by sender, opens the tara list over the
 * Containers table with the current choice preselected, and relabels the pressed button.
 */
using System;
using System.Linq;
using JalteTo.Intermec.Gui.Controls;
using JalteTo.Intermec.Gui.Forms;
using System.Data;

namespace SimplePackingPrinter
{
    /// <summary>
    /// Выбор тары
    /// </summary>
    public class BoxTaraForm:Form
    {
        private readonly Common.Project m_project;

        private Button m_portionButton;
        /// <summary>
        /// These stay null when their buttons are not built, so the handler's reference checks
        /// never match them.
        /// </summary>
        private Button m_boxButton;
        private Button m_containerButton;

        public BoxTaraForm(Common.Project project)
        {
            Caption = "ВЫБОР ТАРЫ";
            m_project = project;
        }

        void OnButton_Click(object sender, EventArgs args)
        {
            if (sender == m_portionButton)
            {
                // A null result means the default was picked; it is stored as null and shown with
                // the fallback label.
                m_project.SelectedPortionTara =
                    SelectTaraForm.GetUserSelectedTara(this, "ТАРА ДЛЯ ПОРЦИИ", m_project.DataSet.Tables["Containers"].AsEnumerable().ToList(), m_project.SelectedPortionTara);
                UpdateButton(m_portionButton, "ПОРЦИЯ:", m_project.SelectedPortionTara?["Name"].ToString() ?? "По умолчанию");
            }
            else if (sender == m_boxButton)
            {
                m_project.SelectedBoxTara =
                    SelectTaraForm.GetUserSelectedTara(this, "ТАРА ДЛЯ ЯЩИКА", m_project.DataSet.Tables["Containers"].AsEnumerable().ToList(), m_project.SelectedBoxTara);
                UpdateButton(m_boxButton, "ЯЩИК:", m_project.SelectedBoxTara?["Name"].ToString() ?? "По умолчанию");
            }
            else if (sender == m_containerButton)
            {
                m_project.SelectedContainerTara =
                    SelectTaraForm.GetUserSelectedTara(this, "ТАРА ДЛЯ ПАЛЛЕТА", m_project.DataSet.Tables["Containers"].AsEnumerable().ToList(), m_project.SelectedContainerTara);
                UpdateButton(m_containerButton, "ПАЛЛЕТ:", m_project.SelectedContainerTara?["Name"].ToString() ?? "По умолчанию");
            }
        }


        void UpdateButton(Button button, string captionText, string valueText)
        {
            // Uses the same 27-character layout as the menu: a 5-character caption with a
            // 12-character value gets 10 spaces; longer pairs get none.
            var space = 27 - captionText.Length - valueText.Length;
            var s = new string(' ', space > 0 ? space : 0);
            button.Text = captionText + s + valueText;
        }

        protected override void BuildLayout(FormLayoutBuilder builder)
        {
            m_portionButton = builder.AddButton(1, 1, 1);
            m_portionButton.Click += OnButton_Click;
            UpdateButton(m_portionButton, "ПОРЦИЯ:", m_project.SelectedPortionTara?["Name"].ToString() ?? "По умолчанию");
            if (m_project.ProjectSettings.BoxEnabled)
            {

                m_boxButton = builder.AddButton(2, 1, 1);
                m_boxButton.Click += OnButton_Click;
                UpdateButton(m_boxButton, "ЯЩИК:", m_project.SelectedBoxTara?["Name"].ToString() ?? "По умолчанию");
                if (m_project.ProjectSettings.ContainerEnabled)
                {
                    m_containerButton = builder.AddButton(3, 1, 1);
                    m_containerButton.Click += OnButton_Click;
                    UpdateButton(m_containerButton, "ПАЛЛЕТ:", m_project.SelectedContainerTara?["Name"].ToString() ?? "По умолчанию");
                }

            }
        }
    }
}
