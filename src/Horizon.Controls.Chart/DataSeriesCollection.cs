/*
 * A FreezableCollection of DataSeries that keeps a parallel list of CurveSource wrappers,
 * maintained from its own CollectionChanged event. It also passes its Owner on to each series
 * added.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;

using Horizon.Controls.Chart.Models;

namespace Horizon.Controls.Chart
{
    public class DataSeriesCollection : FreezableCollection<DataSeries>
    {
        private List<CurveSource> curveSources;

        public DataSeriesCollection()
        {
            // Subscribes through the interface, so curveSources follows every later change to the
            // collection.
            curveSources = new List<CurveSource>();
            ((INotifyCollectionChanged)this).CollectionChanged += CollectionChanged;
        }

        internal IEnumerable CurveSources
        {
            get { return curveSources; }
        }

        /// <summary>
        /// Copied to a series only when it is added or replaced in; changing Owner later leaves
        /// existing series untouched.
        /// </summary>
        public DependencyObject Owner
        {
            get;
            set;
        }

        private static void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            DataSeriesCollection col = sender as DataSeriesCollection;
            switch (e.Action)
            {
                // Each added series takes the collection's Owner and gets a fresh wrapper, with no
                // check for an existing one.
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        foreach (DataSeries item in e.NewItems)
                        {
                            item.Owner = col.Owner;
                            col.curveSources.Add(new CurveSource() { DataSeries = item });
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems != null)
                    {
                        foreach (DataSeries item in e.OldItems)
                        {
                            col.curveSources.RemoveAll(x => x.DataSeries == item);
                        }
                    }
                    break;
                // Old wrappers are removed first. Each new series also loses any wrapper it
                // already had before one is added, so it ends with exactly one.
                case NotifyCollectionChangedAction.Replace:
                    if (e.OldItems != null)
                    {
                        foreach (DataSeries item in e.OldItems)
                        {
                            col.curveSources.RemoveAll(x => x.DataSeries == item);
                        }
                    }
                    if (e.NewItems != null)
                    {
                        foreach (DataSeries item in e.NewItems)
                        {
                            item.Owner = col.Owner;
                            col.curveSources.RemoveAll(x => x.DataSeries == item);
                            col.curveSources.Add(new CurveSource() { DataSeries = item });
                        }
                    }
                    break;
                // Reset empties the wrappers outright. Move is ignored, so wrapper order need not
                // follow series order.
                case NotifyCollectionChangedAction.Reset:
                    col.curveSources.Clear();
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
            }
        }
    }
}
