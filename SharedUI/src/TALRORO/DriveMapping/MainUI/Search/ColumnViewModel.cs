/*
 * Keeps the localized header texts of the search result columns as bindable properties and marks
 * the sorted column by appending an up or down arrow suffix. SortBy strips any arrow from the
 * given header text and resolves it through a lookup of six header strings that is built on first
 * use. It then stores the column with its direction and rewrites all six headers so only the match
 * carries the arrow. Every header setter raises PropertyChanged so a bound view refreshes, and
 * RestoreOriginalTitles reloads the plain texts without clearing the stored sort state.
 */
using TALRORO.DriveMapping.Code;

namespace TALRORO.DriveMapping.MainUI.Search;

using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;

public class ColumnViewModel : INotifyPropertyChanged
{
    #region Private variables
    /// <summary>
    /// Suffixes appended to the sorted header; GetResource strips them again so a title shown as
    /// "Size ^" maps back to "Size".
    /// </summary>
    private const string upArrow = " ^";
    private const string downArrow = " v";
    /// <summary>
    /// Maps each of six header texts to itself and is filled on the first GetResource call;
    /// UpdateSortArrows indexes its keys by position.
    /// </summary>
    private Dictionary<string, string> resourceDictionary = new Dictionary<string, string>();

    private string nameColumnHeader = ResManager.GetResString("NameColumnHeader");
    private string inFolderColumnHeader = ResManager.GetResString("InFolderColumnHeader");
    private string sizeColumnHeader = ResManager.GetResString("SizeColumnHeader");
    private string typeColumnHeader = ResManager.GetResString("TypeColumnHeader");
    private string dateModifiedColumnHeader = ResManager.GetResString("DateModifiedColumnHeader");
    private string dateCreatedColumnHeader = ResManager.GetResString("DateCreatedColumnHeader");
    private string searchTypeColumnHeader = ResManager.GetResString("SearchTypeColumnHeader");
    /// <summary>
    /// Plain header text of the sorted column; it is null until SortBy runs and an empty string
    /// when the name did not resolve.
    /// </summary>
    private string sortedColumn;
    private bool isAscending = true;
    #endregion
    #region Public Methods

    /// <summary>
    /// Removes one kind of arrow suffix, checking the up arrow first, and returns the plain header,
    /// so "Size v" gives "Size"; a text that is not one of the six headers throws
    /// KeyNotFoundException.
    /// </summary>
    public string GetResource( string key)
    {
        // Built only once, on demand; two headers with the same localized text would make Add
        // throw on the duplicate key.
        if (resourceDictionary.Count == 0)
        {
            resourceDictionary.Add(ResManager.GetResString("NameColumnHeader"), ResManager.GetResString("NameColumnHeader"));
            resourceDictionary.Add(ResManager.GetResString("InFolderColumnHeader"), ResManager.GetResString("InFolderColumnHeader"));
            resourceDictionary.Add(ResManager.GetResString("SizeColumnHeader"), ResManager.GetResString("SizeColumnHeader"));
            resourceDictionary.Add(ResManager.GetResString("TypeColumnHeader"), ResManager.GetResString("TypeColumnHeader"));
            resourceDictionary.Add(ResManager.GetResString("DateModifiedColumnHeader"), ResManager.GetResString("DateModifiedColumnHeader"));
            resourceDictionary.Add(ResManager.GetResString("DateCreatedColumnHeader"), ResManager.GetResString("DateCreatedColumnHeader"));
        }
        string resKey = key;
        if (key.Contains(upArrow))
        {
            resKey = key.Replace(upArrow, String.Empty);
        }
        else if (key.Contains(downArrow))
        {
            resKey = key.Replace(downArrow, String.Empty);
        }

        return resourceDictionary[resKey];
    }

    private string RemoveSortArrow(string columnName)
    {
        string modString = columnName;
        if (columnName.Contains(upArrow))
        {
            modString = columnName.Replace(upArrow, String.Empty);
        }
        else if (columnName.Contains(downArrow))
        {
            modString = columnName.Replace(downArrow, String.Empty);
        }
        return modString;
    }
    #endregion

    #region Binding Objects
    /// <summary>
    /// Unlike the other header setters, this one raises PropertyChanged even when the value is
    /// unchanged.
    /// </summary>
    public String NameColumnHeader
    {
        get { return nameColumnHeader; }
        set
        {
            nameColumnHeader = value;
            OnPropertyChanged("NameColumnHeader");
        }
    }

    public String InFolderColumnHeader
    {
        get { return inFolderColumnHeader; }
        set
        {
            if (inFolderColumnHeader != value)
            {
                inFolderColumnHeader = value;
                OnPropertyChanged("InFolderColumnHeader");
            }
        }
    }

    public String SizeColumnHeader
    {
        get { return sizeColumnHeader; }
        set
        {
            if (sizeColumnHeader != value)
            {
                sizeColumnHeader = value;
                OnPropertyChanged("SizeColumnHeader");
            }
        }
    }

    public String TypeColumnHeader
    {
        get { return typeColumnHeader; }
        set
        {
            if (typeColumnHeader != value)
            {
                typeColumnHeader = value;
                OnPropertyChanged("TypeColumnHeader");
            }
        }
    }

    public String DateModifiedColumnHeader
    {
        get { return dateModifiedColumnHeader; }
        set
        {
            if (dateModifiedColumnHeader != value)
            {
                dateModifiedColumnHeader = value;
                OnPropertyChanged("DateModifiedColumnHeader");
            }
        }
    }

    public String DateCreatedColumnHeader
    {
        get { return dateCreatedColumnHeader; }
        set
        {
            if (dateCreatedColumnHeader != value)
            {
                dateCreatedColumnHeader = value;
                OnPropertyChanged("DateCreatedColumnHeader");
            }
        }
    }
    public String SearchTypeColumnHeader
    {
        get { return searchTypeColumnHeader; }
        set
        {
            if (searchTypeColumnHeader != value)
            {
                searchTypeColumnHeader = value;
                OnPropertyChanged("SearchTypeColumnHeader");
            }
        }
    }

    /// <summary>
    /// Order matters: sortedColumn and isAscending must be set before UpdateSortArrows reads them,
    /// and resolving the name first also fills the lookup that UpdateSortArrows indexes.
    /// </summary>
    public void SortBy(string columnName, bool bAscending)
    {
        sortedColumn = parseColumnNam(columnName);

        isAscending = bAscending;

        UpdateSortArrows();
    }

    /// <summary>
    /// Returns the arrow-free header when the input contains it, as it does for both "Name ^" and
    /// "Name"; otherwise it returns an empty string so no header matches, and unknown names throw
    /// from GetResource.
    /// </summary>
    private string parseColumnNam(string columnName)
    {
        if (columnName.Contains(GetResource(columnName)))
        {
            return GetResource(columnName);
        }
        return "";
    }
    /// <summary>
    /// Relies on the keys enumerating in the order GetResource added them, so index 0 is the name
    /// header and index 5 is the date created header; the search type header is not touched here.
    /// </summary>
    private void UpdateSortArrows()
    {
        List<string> columnNames = resourceDictionary.Keys.ToList();
        NameColumnHeader = GetSortColumnHeaderTitle(columnNames[0]);
        InFolderColumnHeader = GetSortColumnHeaderTitle(columnNames[1]);
        SizeColumnHeader = GetSortColumnHeaderTitle(columnNames[2]);
        TypeColumnHeader = GetSortColumnHeaderTitle(columnNames[3]);
        DateModifiedColumnHeader = GetSortColumnHeaderTitle(columnNames[4]);
        DateCreatedColumnHeader = GetSortColumnHeaderTitle(columnNames[5]);
    }

    /// <summary>
    /// Only the sorted column gets a suffix: with sortedColumn "Size" and isAscending false, "Size"
    /// becomes "Size v" and every other title is returned as is.
    /// </summary>
    private string GetSortColumnHeaderTitle(string columnName)
    {
        if (columnName != sortedColumn)
        {
            return columnName;
        }

        if (isAscending)
            return columnName + upArrow;
        else
            return columnName + downArrow;
    }

    /// <summary>
    /// This method reset the column titles to their original names without sorting arrows.
    /// </summary>
    public void RestoreOriginalTitles()
    {
        // These are read from ResManager. sortedColumn and isAscending are left
        // unchanged.
        NameColumnHeader = ResManager.GetResString("NameColumnHeader");
        InFolderColumnHeader = ResManager.GetResString("InFolderColumnHeader");
        SizeColumnHeader = ResManager.GetResString("SizeColumnHeader");
        TypeColumnHeader = ResManager.GetResString("TypeColumnHeader");
        DateModifiedColumnHeader = ResManager.GetResString("DateModifiedColumnHeader");
        DateCreatedColumnHeader = ResManager.GetResString("DateCreatedColumnHeader");
    }

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// The null-conditional call makes raising the event with no subscribers do nothing; callers
    /// pass the property name as a literal string.
    /// </summary>
    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
}
