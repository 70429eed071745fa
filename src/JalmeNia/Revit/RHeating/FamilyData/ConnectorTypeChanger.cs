/*
 * User control pairing a list of connector-position pictures with a preview box, with localized
 * texts.
 */
using System.Windows.Forms;
using Ac.Mui;

namespace JalmeNia.Revit.RHeating.FamilyData
{
    public partial class ConnectorTypeChanger : UserControl
    {
        public ConnectorTypeChanger()
        {
            InitializeComponent();
            Localization.SetControlsText(this);
        }
    }
}
