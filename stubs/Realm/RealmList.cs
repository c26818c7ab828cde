// Stand-in for the Realm package: the lists of managed objects and the live results of All.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Realms
{
    internal interface IRealmList
    {
        void Link(bool update);
        void Replace(RealmObjectBase old, RealmObjectBase replacement);
        void SetItems(IEnumerable items);
    }

    /// <summary>A managed object's list: a change brings new objects into the store and is saved with the store.</summary>
    internal sealed class RealmList<T> : IList<T>, IRealmList
    {
        readonly List<T> items;
        readonly Store store;

        internal RealmList(Store store, IEnumerable<T> items)
        {
            this.store = store;
            this.items = new List<T>(items ?? Enumerable.Empty<T>());
        }

        void Change(Action<List<T>> change) => store.Write(() => { lock (items) change(items); });

        T Adopt(T item)
        {
            if (item is RealmObjectBase obj && !obj.IsManaged)
                store.Add(obj, true);
            return item;
        }

        // Real Realm drops a removed object from every list that holds it; so does each read here.
        List<T> Live()
        {
            items.RemoveAll(i => i is RealmObjectBase obj && obj.Removed);
            return items;
        }

        public T this[int index]
        {
            get { lock (items) return Live()[index]; }
            set => Change(l => l[index] = Adopt(value));
        }

        public int Count { get { lock (items) return Live().Count; } }
        public bool IsReadOnly => false;

        public void Add(T item) => Change(l => l.Add(Adopt(item)));
        public void Insert(int index, T item) => Change(l => l.Insert(index, Adopt(item)));

        public bool Remove(T item)
        {
            var removed = false;
            Change(l => removed = l.Remove(item));
            return removed;
        }

        public void RemoveAt(int index) => Change(l => l.RemoveAt(index));
        public void Clear() => Change(l => l.Clear());

        public bool Contains(T item) { lock (items) return Live().Contains(item); }
        public int IndexOf(T item) { lock (items) return Live().IndexOf(item); }
        public void CopyTo(T[] array, int arrayIndex) { lock (items) Live().CopyTo(array, arrayIndex); }

        // Walks a copy, so the list may change (objects removed, say) while it is walked.
        public IEnumerator<T> GetEnumerator() { lock (items) return ((IEnumerable<T>)Live().ToArray()).GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        void IRealmList.Link(bool update)
        {
            if (!typeof(RealmObjectBase).IsAssignableFrom(typeof(T)))
                return;
            lock (items)
            {
                items.RemoveAll(i => i == null || ((RealmObjectBase)(object)i).Removed);
                foreach (var obj in items.Cast<RealmObjectBase>().Where(o => !o.IsManaged).ToList())
                    store.Add(obj, update);
            }
        }

        void IRealmList.Replace(RealmObjectBase old, RealmObjectBase replacement)
        {
            lock (items)
                for (var i = 0; i < items.Count; i++)
                    if (ReferenceEquals(items[i], old))
                        items[i] = (T)(object)replacement;
        }

        void IRealmList.SetItems(IEnumerable values)
        {
            var copy = values.Cast<T>().ToList();
            lock (items)
            {
                items.Clear();
                items.AddRange(copy);
            }
        }
    }

    /// <summary>The result of All: each enumeration takes the store's objects of the type as they are then.</summary>
    internal sealed class Results<T> : IEnumerable<T>
    {
        readonly Store store;
        readonly Type type;

        internal Results(Store store, Type type)
        {
            this.store = store;
            this.type = type;
        }

        public IEnumerator<T> GetEnumerator()
            => (type == null ? Enumerable.Empty<T>() : store.Snapshot(type).Cast<T>()).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
