using System.Collections.Generic;

namespace Intel.Deployment.Bootstrapper.ViewModels
{
    /// <summary>
    /// A page whose text is the resource string named by its identifier, followed by the paragraphs
    /// identifier_1, identifier_2, ...; other strings are bound by name through the indexer.
    /// </summary>
    public class ResourceStringViewModel : BaseViewModel
    {
        public ResourceStringViewModel()
        {
        }

        public ResourceStringViewModel(string identifier)
        {
            Identifier = identifier;
        }

        public string Identifier { get; private set; }

        public string Text
        {
            get { return Identifier == null ? null : ResourceStrings.GetString(Identifier); }
        }

        public List<string> Paragraphs
        {
            get
            {
                var paragraphs = new List<string>();
                string paragraph;
                for (int index = 1; Identifier != null && (paragraph = ResourceStrings.GetString(Identifier + "_" + index)) != null; index++)
                {
                    paragraphs.Add(paragraph);
                }
                return paragraphs;
            }
        }

        public string this[string name]
        {
            get { return ResourceStrings.GetString(name); }
        }
    }
}
