/*
 * Holds a single text string that can be replaced through Text and is returned unchanged by
 * ToString, so it displays as itself.
 */
namespace ReqPro2RequirementsUI.Model
{
    class ImportMessage
    {
        private string text;
        public string Text
        {
            get => text;
            set => text = value;
        }

        public ImportMessage(string text)
        {
            this.text = text;
        }

        public override string ToString()
        {
            return text;
        }
    }
}
