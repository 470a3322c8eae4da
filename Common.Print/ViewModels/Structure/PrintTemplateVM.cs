/*
 * Holds a template's file name and its ordered element list, and FindAll filters the elements by
 * type.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Print.ViewModels;

namespace Common.Print.ViewModels.Structure
{
    /// <summary>A print template: its elements in page order.</summary>
    public class PrintTemplateVM
    {
        public string FileName { get; set; }

        public List<PrintElementViewModel> Elements { get; set; } = new List<PrintElementViewModel>();

        /// <summary>
        /// OfType is lazy, so the result reflects Elements as they stand when it is enumerated,
        /// kept in list order.
        /// </summary>
        public IEnumerable<T> FindAll<T>()
        {
            return Elements.OfType<T>();
        }
    }
}
