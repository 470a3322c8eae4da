/*
 * Names a technician; ToString(true) gives the title, a space and the name, or only the name when
 * the title is null or empty.
 */
namespace Cores.Core.Aud
{
    public class Technician
    {
        public string Name { get; set; }

        public string Title { get; set; }

        public string ToString(bool withTitle)
        {
            return withTitle && !string.IsNullOrEmpty(Title) ? Title + " " + Name : Name;
        }
    }
}
