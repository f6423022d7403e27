/*
 * Base view model for one wizard page: subclasses implement Start, and a hosting wizard subscribes
 * to the Next, Back, Retry and IsReadyForNextChanged events to drive navigation. Most settable
 * properties raise PropertyChanged only when the value actually changes. WizardStepProperties lets
 * XAML give a view a title, which is copied into the step's Title whenever the view's DataContext
 * becomes a step.
 */
namespace Zalrevel.Startup
{
    using System;
    using System.Threading;
    using System.Windows;

    /// <summary>
    /// Base class for each wizard step view model implementation
    /// </summary>
    public abstract class WizardStep : NotifyPropertyChangedBase
    {
        private NotifyPropertyChangedBase header;
        /// <summary>
        /// ShowAppTitle has no setter, so subclasses assign this field directly, and no change
        /// notification is raised.
        /// </summary>
        protected bool showAppTitle;
        /// <summary>
        /// Steps have a header by default; only subclasses can turn it off, and they do so without
        /// notification.
        /// </summary>
        private bool hasHeader = true;
        private string title;
        private bool isFinal;
        private bool isNextApply;
        private bool isReadyForNext;
        private bool canGoBack = true;
        private bool skipOnBack;
        private bool forceNext;
        private object forceNextObject;
        private bool continueImmediately;

        /// <summary>
        /// Each step implements this to begin its work; the token lets a caller cancel a
        /// long-running start.
        /// </summary>
        public abstract void Start(CancellationToken cancellationToken);

        /// <summary>
        /// Starts the step with no way to cancel it.
        /// </summary>
        public void Start()
        {
            Start(CancellationToken.None);
        }

        public bool HasHeader
        {
            get
            {
                return hasHeader;
            }
            protected set
            {
                hasHeader = value;
            }
        }

        public NotifyPropertyChangedBase Header
        {
            get
            {
                return header;
            }
            set
            {
                // Reference comparison: assigning the same header object again raises nothing.
                if (header == value)
                {
                    return;
                }

                header = value;
                NotifyPropertyChanged(() => Header);
            }
        }

        public bool ShowAppTitle
        {
            get
            {
                return showAppTitle;
            }
        }

        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                // Strings compare by value, so assigning equal text again raises no event.
                if (title == value)
                {
                    return;
                }

                title = value;
                NotifyPropertyChanged(() => Title);
            }
        }

        public bool IsFinal
        {
            get
            {
                return isFinal;
            }
            set
            {
                if (isFinal == value)
                {
                    return;
                }

                isFinal = value;
                NotifyPropertyChanged(() => IsFinal);
            }
        }

        public bool IsNextApply
        {
            get
            {
                return isNextApply;
            }
            set
            {
                if (isNextApply == value)
                {
                    return;
                }

                isNextApply = value;
                NotifyPropertyChanged(() => IsNextApply);
            }
        }

        public bool CanGoBack
        {
            get
            {
                return canGoBack;
            }
            set
            {
                if (canGoBack == value)
                {
                    return;
                }

                canGoBack = value;
                NotifyPropertyChanged(() => CanGoBack);
            }
        }

        public bool IsReadyForNext
        {
            get
            {
                return isReadyForNext;
            }
            set
            {
                if (isReadyForNext == value)
                {
                    return;
                }

                isReadyForNext = value;

                // IsReadyForNextChanged fires before PropertyChanged, so a subscribed host sees
                // the new value before the bound UI is notified.
                if (IsReadyForNextChanged != null)
                {
                    IsReadyForNextChanged(this);
                }

                NotifyPropertyChanged(() => IsReadyForNext);
            }
        }

        public bool SkipOnBack
        {
            get
            {
                return skipOnBack;
            }
            set
            {
                if (skipOnBack == value)
                {
                    return;
                }

                skipOnBack = value;
                NotifyPropertyChanged(() => SkipOnBack);
            }
        }

        public bool ForceNext
        {
            get
            {
                return forceNext;
            }
            set
            {
                if (forceNext == value)
                {
                    return;
                }

                forceNext = value;
                // Switching ForceNext on also sets SkipOnBack and ContinueImmediately; switching
                // it off leaves both as they are.
                if (forceNext)
                {
                    SkipOnBack = true;
                    ContinueImmediately = true;
                }
                NotifyPropertyChanged(() => ForceNext);
            }
        }

        public object ForceNextObject
        {
            get
            {
                return forceNextObject;
            }
            set
            {
                // There is no equality check here, so every assignment raises PropertyChanged,
                // even with the same object.
                forceNextObject = value;
                NotifyPropertyChanged(() => ForceNextObject);
            }
        }

        public bool ContinueImmediately
        {
            get
            {
                return continueImmediately;
            }
            set
            {
                if (continueImmediately == value)
                {
                    return;
                }

                continueImmediately = value;
                NotifyPropertyChanged(() => ContinueImmediately);
            }
        }

        /// <summary>
        /// Only subclasses set it, and reads get no change notification.
        /// </summary>
        public WizardMessage WizardMessage { get; protected set; }

        public event Action<WizardStep> BackEvent;

        /// <summary>
        /// Does nothing when no handler is subscribed; the host decides what going back means.
        /// </summary>
        public void Back()
        {
            if (BackEvent != null)
            {
                BackEvent(this);
            }
        }

        public event Action<WizardStep> NextEvent;
        public void Next()
        {
            // Marks the step ready first, which may raise IsReadyForNextChanged, before NextEvent
            // asks the host to advance.
            IsReadyForNext = true;
            if (NextEvent != null)
            {
                NextEvent(this);
            }
        }

        public event Action<WizardStep> RetryEvent;

        public void Retry()
        {
            if (RetryEvent != null)
            {
                RetryEvent(this);
            }
        }

        public event Action<WizardStep> IsReadyForNextChanged;

        /// <summary>
        /// Empty by default; subclasses override it to react to being stopped.
        /// </summary>
        public virtual void Stop(StopMethod method)
        {
        }

        /// <summary>
        /// Allows entry by default; a subclass returns false to refuse it.
        /// </summary>
        public virtual bool AllowEnteringBackStep()
        {
            return true;
        }
    }

    /// <summary>
    /// Attached Title property for views; its only link to steps is the DataContextChanged hook
    /// that SetTitle adds.
    /// </summary>
    public static class WizardStepProperties
    {
        /// <summary>
        /// Registered against UserControl with the default "empty", which GetTitle returns for any
        /// element whose title was never set.
        /// </summary>
        public static readonly DependencyProperty Title =
            DependencyProperty.RegisterAttached("Title", typeof(string), typeof(System.Windows.Controls.UserControl), new PropertyMetadata("empty"));

        public static void SetTitle(DependencyObject d, string value)
        {
            var frameworkElement = d as FrameworkElement;
            if (frameworkElement != null)
            {
                // Unsubscribing before subscribing keeps exactly one handler per element, however
                // often SetTitle runs.
                frameworkElement.DataContextChanged -= StepChanged;
                frameworkElement.DataContextChanged += StepChanged;
            }
            d.SetValue(Title, value);
        }

        private static void StepChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Ignores data contexts that are not wizard steps, including null when the context is
            // cleared.
            var step = e.NewValue as WizardStep;
            if (step == null)
            {
                return;
            }

            var dependencyObject = sender as DependencyObject;
            if (dependencyObject == null)
            {
                return;
            }

            // The title is copied only when the DataContext changes, so setting it after a step is
            // already the DataContext leaves that step untouched until the next change.
            step.Title = GetTitle(dependencyObject);
        }

        public static string GetTitle(DependencyObject d)
        {
            return (string)d.GetValue(Title);
        }
    }
}
