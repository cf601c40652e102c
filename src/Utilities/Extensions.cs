/*
 * Helpers that run collection changes and arbitrary actions synchronously on the WPF application's
 * dispatcher, plus a depth-first walk over a visual tree.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace ConfigMgrPortalInstaller.Utilities
{
  public static class Extensions
  {
    public static void AddOnDispatcher<T>(this ICollection<T> collection, T item)
    {
      // Dispatcher.Invoke blocks the caller until the add has run on the UI thread, so the item is
      // present when this returns.
      Application.Current.Dispatcher.Invoke(() => collection.Add(item));
    }

    public static void RemoveOnDispatcher<T>(this ICollection<T> collection, T item)
    {
      Application.Current.Dispatcher.Invoke(() => collection.Remove(item));
    }

    public static void InsertOnDispatcher<T>(this System.Collections.ObjectModel.ObservableCollection<T> collection, int index, T item)
    {
      Application.Current.Dispatcher.Invoke(() => collection.Insert(index, item));
    }


    public static void RunOnUI(Action action)
    {
      Application.Current.Dispatcher.Invoke(() => action());
    }

    public static IEnumerable<DependencyObject> GetAllChildren(this DependencyObject control)
    {
      // The control itself comes first, then every visual descendant depth-first in child-index
      // order; logical-only children are not visited.
      yield return control;
      var childCount = VisualTreeHelper.GetChildrenCount(control);
      for (var i = 0; i < childCount; i++)
      {
        var child = VisualTreeHelper.GetChild(control, i);
        // Recursion re-yields each level, so a tree of depth d passes every node through d nested
        // iterators.
        foreach (var grandChild in GetAllChildren(child))
        {
          yield return grandChild;
        }
      }
    }
  }
}
