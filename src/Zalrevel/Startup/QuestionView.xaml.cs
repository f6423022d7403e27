/*
 * Code-behind whose only work is loading the view's XAML layout in the constructor.
 */
namespace Zalrevel.Startup
{
    using Lleap.Ui.Base.Bases.UserControls;
    using System.Windows;

    public partial class QuestionView : LleapBaseSpecialIotUserControl
    {
        public QuestionView()
        {
            InitializeComponent();        
        }
    }
}
