/*
 * Copies a sequence of TextHistoryValue records into an array once, at construction, and offers
 * read-only index access and enumeration over that snapshot.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Quabeno.Tools.SharePoint.Data
{
    internal class TextHistoryValueCollection : IEnumerable<TextHistoryValue>
    {
        private TextHistoryValue[] values;

        public TextHistoryValueCollection(IEnumerable<TextHistoryValue> values)
        {
            // ToArray reads the source right away, so later changes to that source do not show
            // here. A null source throws.
            this.values = values.ToArray();
        }

        public TextHistoryValue this[int index]
        {
            get
            {
                // A null array is swapped for an empty one, so any index then throws an
                // out-of-range error rather than a null reference.
                if (this.values == null) { this.values = new TextHistoryValue[] { }; }
                return this.values[index];
            }
        }

        public IEnumerator<TextHistoryValue> GetEnumerator()
        {
            if (this.values == null) { this.values = new TextHistoryValue[] { }; }
            return this.values.AsEnumerable().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            if (this.values == null) { this.values = new TextHistoryValue[] { }; }
            return this.values.AsEnumerable().GetEnumerator();
        }
    }
}
