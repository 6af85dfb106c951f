using System;
using System.Collections.Generic;
using System.Linq;

namespace Quabeno.Tools.SharePoint.Data
{
  /// <summary>Entity class representing a text history as <see cref="TextHistoryValue"/>.</summary>
  internal class TextHistoryValueCollection : IEnumerable<TextHistoryValue>
  {
    /// <summary>Constructor method.</summary>
    /// <param name="values">Enumerable object containing text history values.</param>
    public TextHistoryValueCollection(IEnumerable<TextHistoryValue> values)
    {
      // ToArray copies the source, so later changes to it do not affect this collection. A null
      // source throws ArgumentNullException here.
      this.values = values.ToArray();
    }

    /// <summary>Gets the text history value with the specified index.</summary>
    /// <param name="index">Index.</param>
    /// <exception cref="IndexOutOfRangeException"><paramref name="index"/> is outside the bounds of the history values.</exception>
    public TextHistoryValue this[int index]
    {
      get
      {
        // Falling back to an empty array means an out-of-range index throws
        // IndexOutOfRangeException, not NullReferenceException.
        if (this.values == null)
          this.values = new TextHistoryValue[0];
        return this.values[index];
      }
    }

    #region IEnumerable<TextHistoryValue>

    /// <summary>Gets an enumerator to enumerate through the text history values made available.</summary>
    /// <returns>Enumerator.</returns>
    public IEnumerator<TextHistoryValue> GetEnumerator()
    {
      if (this.values == null)
        this.values = new TextHistoryValue[0];
      // AsEnumerable is used so that the generic enumerator is returned, since the array's own
      // GetEnumerator is non-generic.
      return this.values.AsEnumerable().GetEnumerator();
    }

    #endregion

    #region IEnumerable

    /// <summary>Gets an enumerator to enumerate through the text history values made available.</summary>
    /// <returns>Enumerator.</returns>
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      if (this.values == null)
        this.values = new TextHistoryValue[0];
      return this.values.AsEnumerable().GetEnumerator();
    }

    #endregion

    /// <summary>Array persisting the history values.</summary>
    private TextHistoryValue[] values;
  }
}
