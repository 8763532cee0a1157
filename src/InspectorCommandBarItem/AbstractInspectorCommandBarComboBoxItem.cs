using System.Reflection;
using Microsoft.Office.Core;
using Lorvolin.LoggerIF;
using Lorvolin.CA.OutlookIntegration2003.InspectorCommandBar;
using Lorvolin.CA.OutlookIntegrationCommon.Common;
using Lorvolin.CA.OutlookIntegrationDataContracts;

namespace Lorvolin.CA.OutlookIntegration2003.InspectorCommandBarItem
{
    /// <summary>
    /// Base for a combo box of the call-control toolbar. It follows the window's call like the
    /// call-control buttons do; its control is a combo box whose Change goes to ComboBoxChanged.
    /// </summary>
    public abstract class AbstractInspectorCommandBarComboBoxItem : AbstractInspectorCommandBarCallControlItem
    {
        #region Constructor

        protected AbstractInspectorCommandBarComboBoxItem(AbstractInspectorCommandBar commandBar, bool addSeparator, CallControlButtonType buttonType)
            : base(commandBar, addSeparator, buttonType)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Text shown in the combo box.
        /// </summary>
        protected string Text
        {
            set
            {
                foreach (CommandBarControl control in GetOwnControls())
                {
                    CommandBarComboBox comboBox = control as CommandBarComboBox;
                    if (comboBox != null)
                    {
                        comboBox.Text = value;
                    }
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Empties the combo box list.
        /// </summary>
        protected void Clear()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            foreach (CommandBarControl control in GetOwnControls())
            {
                CommandBarComboBox comboBox = control as CommandBarComboBox;
                if (comboBox != null)
                {
                    comboBox.Clear();
                }
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Inserts an entry into the combo box list at the given 1-based index.
        /// </summary>
        protected void AddComboBoxItem(string text, int index)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            foreach (CommandBarControl control in GetOwnControls())
            {
                CommandBarComboBox comboBox = control as CommandBarComboBox;
                if (comboBox != null)
                {
                    comboBox.AddItem(text, index);
                }
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Adds a combo box to the toolbar and connects its Change.
        /// </summary>
        protected override CommandBarControl AddControl()
        {
            CommandBarComboBox comboBox = (CommandBarComboBox)CommandBar.CommandBar.Controls.Add(MsoControlType.msoControlComboBox, Constant.Missing, parameter, Constant.Missing, true);
            comboBox.Change += ComboBoxChanged;
            return comboBox;
        }

        protected override void RemoveControlEvents(CommandBarControl control)
        {
            ((CommandBarComboBox)control).Change -= ComboBoxChanged;
        }

        /// <summary>
        /// A combo box has no Click.
        /// </summary>
        protected sealed override void ButtonClicked(CommandBarButton ctrl, ref bool cancelDefault)
        {
        }

        /// <summary>
        /// Change of any combo box with the item's Tag; handlers compare ctrl.Parameter with
        /// parameter.
        /// </summary>
        protected abstract void ComboBoxChanged(CommandBarComboBox ctrl);

        #endregion
    }
}
