/*
 * TextBox subclass that adds no members; its constructor only calls the base constructor.
 */
namespace Dalmemex.Configurator.Common.UserControls
{
    using System.Windows.Controls;

    public class TextBoxDependentOnEditMode : TextBox
    {
        public TextBoxDependentOnEditMode()
            : base()
        {
        }
    }
}
