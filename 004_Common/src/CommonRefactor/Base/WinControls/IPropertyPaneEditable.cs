/*
 * Lets an object give a friendly name and enumerate its property-pane properties.
 */
using System.Collections.Generic;

namespace CommonRefactor.Base.WinControls;
  public interface IPropertyPaneEditable
  {
    string FriendlyObjectName { get; }
    IEnumerable<PropertyPaneProperty> GetPropertyEnumerator();
  }
