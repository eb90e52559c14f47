/*
 * Stores drag-and-drop payload values keyed by type. AddData files a value under its type, HasType
 * checks for that key, and GetData looks the value up and casts it.
 */
using System;
using System.Collections.Generic;

using PelteMex.LWData;
using ProjectSys;

namespace PelteMex.Rubicon.Input;

/// <summary>
/// <see cref="IDataObjectHelper"/> used by <see cref="DragEventConverter"/>
/// to carry typed payload through drag-and-drop.
/// </summary>
public class DataObjectHelper : IDataObjectHelper
{
    private readonly Dictionary<Type, object> _objects = new();

    public void AddData<T>(T value)
    {
        // The key is the static type argument, so AddData<object>(s) and AddData<string>(s) land
        // under different keys. A second value of the same type throws, because Dictionary.Add
        // rejects duplicate keys.
        _objects.Add(typeof(T), value);
    }

    public SymbolReference ToSymbolRef(MpsMediaCacheManager mngr)
    {
        return null;
    }

    public bool HasImage() { return false; }
    public bool HasSound() { return false; }
    public bool HasVideo() { return false; }
    public bool HasText() { return false; }

    public string GetSound() { return null; }
    public string GetVideo() { return null; }
    public string GetTextContent() { return null; }

    public bool HasType(Type objType)
    {
        return _objects.ContainsKey(objType);
    }

    public object GetData(Type objType)
    {
        // An absent type throws KeyNotFoundException, so check HasType first.
        return _objects[objType];
    }

    public T GetData<T>()
    {
        return (T)GetData(typeof(T));
    }
}
