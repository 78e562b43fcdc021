/*
 * Attribute holding a header string and a content string, both fixed at construction.
 */
namespace Pro.Serialization.Control
{
    public class StaticHeaderAttribute : ControlAttributeBase
    {
        public string Header { get; }
        public string Content { get; }

        public StaticHeaderAttribute(string header, string content)
        {
            Header = header;
            Content = content;
        }
    }
}
