/*
 * Pairs int keys with comparable values and sorts them by value on request, so callers can read
 * the keys back in value order through the indexer.
 */
using System;
using System.Collections.Generic;

namespace Alrivio.Util {
public class SortByValueList {

    private List<SortByValueListItem> list;

    public SortByValueList(int capacity) {
        list = new List<SortByValueListItem>(capacity);
    }

    public void Add(int key, IComparable value) {
        SortByValueListItem li = new SortByValueListItem();
        li.Key = key;
        li.Value = value;
        list.Add(li);
    }

    private static int compareByValue(SortByValueListItem a, SortByValueListItem b) {
        // The value in a is the receiver, so a null value there throws, and the values must be
        // comparable with each other. List.Sort is not stable, so items with equal values may come
        // out in any order.
        return a.Value.CompareTo(b.Value);
    }

    public void SortByValue() {
        list.Sort(compareByValue);
    }

    public SortByValueListItem this[int index] {
        get {
            return list[index];
        }
    }

    public int Count {
        get {
            return list.Count;
        }
    }
}

public class SortByValueListItem {
    public int Key;
    public IComparable Value;
}
}
