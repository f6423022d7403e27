/*
 * Wizard step that shows a fixed title, message, details and button caption, logs them on start
 * and is ready to move on at once. Its OK command advances the wizard through Next. It keeps the
 * referring step and a data object only for others to read.
 */
namespace Zalrevel.Startup
{
    using System.Threading;
    using System.Windows.Input;

    internal class QuestionViewModel : WizardStep
    {
        private WizardStep referer;
        private string title;
        private string message;
        private string details;
        private string button;
        private object data;

        public WizardStep Referer { get { return referer; } }

        public string Title { get { return title; } }

        public string Message { get { return message; } }

        public string Details { get { return details; } }

        public string Button { get { return button; } }

        public object Data { get { return data; } }

        public QuestionViewModel(WizardStep referer, object data, string title, string message, string details, string button)
        {
            // Enables going back and marks this step with SkipOnBack.
            CanGoBack = true;
            SkipOnBack = true;
            this.referer = referer;
            this.data = data;

            this.title = title;
            // The window shows the base Title, which this class's Title hides.
            base.Title = title;
            this.message = message;
            this.details = details;
            this.button = button;
        }

        public override void Start(CancellationToken token)
        {
            Log.Info("Message to user: {0} - {1}", message, details);
            // Nothing is awaited and the token is unused, so the step is ready for Next as soon as
            // it starts.
            IsReadyForNext = true;
        }

        private void Ok()
        {
            Next();
        }

        public ICommand OkCommand
        {
            get
            {
                // A new command is built on each read of the property, with no predicate, so it is
                // always executable.
                return new RelayCommand(_ =>
                {
                    Ok();
                },
                null);
            }
        }
    }
}
