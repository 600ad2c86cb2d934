/*
 * Shows the packing menu for a Project and reports two outcomes to its caller: whether the user
 * asked to close the pallet and whether the selected operator changed. BuildLayout adds buttons in
 * order, each optional one only when its setting or collection allows it, and wires each to a
 * handler that opens a sub-form working on the same Project. Both result properties are set just
 * before Close, so the caller should read them after the form has closed.
 */
using JalteTo.Intermec.Gui;
using JalteTo.Intermec.Gui.Controls;
using JalteTo.Intermec.Gui.Events;
using JalteTo.Intermec.Gui.Forms;
using System;
using Common;

namespace SimplePackingPrinter
{
    /// <summary>
    /// Форма меню маркировки
    /// </summary>
    public class BoxMenuForm : Form
    {
        /// <summary>
        /// Null unless BuildLayout added the operator button; UpdateOperatorButton is only reached
        /// after that point.
        /// </summary>
        private Button m_selectedOperatorButton;
        private readonly Project m_project;
        

        
        /// <summary>
        /// Запрос от пользователя закрытия контейнера. Значение актуально только после закрытия формы. Решение о закрытии накладной принимает потребитель.
        /// </summary>
        public bool ClosePallet { get; private set; }

        /// <summary>
        /// True если пользователь изменил значение работника
        /// </summary>
        public bool OperatorUpdated { get; private set; }

        public BoxMenuForm(Project project)
        {
            m_project = project;
            Caption = "МЕНЮ МАРКИРОВКИ";
        }

        private void OnButtonCloseContainer_Click(object sender, EventArgs e)
        {
            ClosePallet = true;
            Close();
        }

        private void UpdateOperatorButton()
        {
            const string title = "ОПЕРАТОР:";
            // The fallback label is shown when no operator row is selected.
            var operatorName = m_project.SelectedOperator?["Name"].ToString() ?? "Не выбран";
            // Pads between title and name so the text spans 27 characters: the 9-character title
            // with a 6-character name gives 12 spaces; a name over 18 characters gets no padding
            // and the text runs past 27.
            var space = 27 - title.Length - operatorName.Length;
            var s = new string(' ', space > 0 ? space : 0);
            m_selectedOperatorButton.Text = $"{title}{s}{operatorName}";
        }

        private void OnButtonSelectedTaraButton_Click(object sender, EventArgs args)
        {
            var taraSelection = new BoxTaraForm(m_project);
            // The tara form runs to its end before Update redraws this menu.
            Application.ExecLoop(taraSelection);
            Update();
        }

        private void OnButtonSelectedOperatorButton_Click(object sender, EventArgs args)
        {
            // Keeps the old row so it can be compared by reference once the selection form has
            // written the new one into the project.
            var oldValue = m_project.SelectedOperator;
            SelectOperatorForm.Show(this, m_project);
            UpdateOperatorButton();
            // A change closes the menu at once so the caller can act on OperatorUpdated; picking
            // the same row leaves it open.
            OperatorUpdated = oldValue != m_project.SelectedOperator;
            if (OperatorUpdated)
                Close();
        }

        protected override void BuildLayout(FormLayoutBuilder builder)
        {
            // Each added button takes the next row, so skipped optional buttons leave no gaps.
            var idx = 1;
            if (m_project.ProjectSettings.ContainerEnabled)
            {
                var containerButton = builder.AddButton(idx++, 1, 1);
                containerButton.Text = "ЗАКРЫТЬ ПАЛЛЕТ";
                containerButton.Click += OnButtonCloseContainer_Click;
            }

            // The operator button needs both the setting and at least one row in the Operators
            // table.
            if (m_project.ProjectSettings.OperatorEnabled && m_project.DataSet.Tables["Operators"].Rows.Count > 0)
            {
                m_selectedOperatorButton = builder.AddButton(idx++, 1, 1);
                m_selectedOperatorButton.Text = "ОПЕРАТОР.";
                m_selectedOperatorButton.Click += OnButtonSelectedOperatorButton_Click;
                UpdateOperatorButton();

            }

            var selectedTaraButton = builder.AddButton(idx++, 1, 1);
            selectedTaraButton.Text = "ВЫБОР ТАРЫ";
            selectedTaraButton.Click += OnButtonSelectedTaraButton_Click;
            if (m_project.UserRequestVariables.Count > 0)
            {
                var variablesButton = builder.AddButton(idx++, 1, 1);
                variablesButton.Text = "ПЕРЕМЕННЫЕ";
                variablesButton.Click += VariablesButtonOnClick;
            }
            if (m_project.UserCounters.Count > 0)
            {
                var countersButton = builder.AddButton(idx, 1, 1);
                countersButton.Text = "СЧЕТЧИКИ";
                countersButton.Click += CountersButtonOnClick;
            }
        }

        private void CountersButtonOnClick(object sender, EventArgs eventArgs)
        {
            CountersEditorForm.Show(this, "СЧЕТЧИКИ ПО ЗАПРОСУ", m_project.UserCounters);
        }

        private void VariablesButtonOnClick(object sender, EventArgs eventArgs)
        {
            VariableCollectionEditorForm.Show(this, "ПО ЗАПРОСУ", m_project.UserRequestVariables);
        }
    }
}
