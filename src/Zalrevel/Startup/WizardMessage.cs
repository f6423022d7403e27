/*
 * Immutable message record with required text, optional details that default to null, and image
 * and aux strings that default to empty.
 */
namespace Zalrevel.Startup
{
    public class WizardMessage
    {
        public string Image { get; private set; }

        public string Message { get; private set; }

        public string Details { get; private set; }

        public string Aux { get; private set; }

        public WizardMessage(string message, string details = null, string image = "", string aux = "")
        {
            Message = message;
            Details = details;
            Image = image;
            Aux = aux;
        }
    }
}
