/*
 * Provides a list box that shows transfer entries as one-line text boxes; CountAdd keeps the given
 * edit window and then appends the entry, Clear empties both the internal DataItems collection and
 * the visible items, and refresh only asks for a redraw. DataItems is a UserControl that carries a
 * transfer item and exposes an overridable LoadData hook.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using System;
using System.Collections.ObjectModel;
using Avalonia.Layout;
using TALRORO.DriveMapping.Monitor;
using DataContract.Command;
using Avalonia.Interactivity;

namespace TALRORO.DriveMapping.Code
{
    public class CustomListBox : ListBox
    {
        private EditedTransferWindow? _EditWindow;
        /// <summary>
        /// Reuses the stock ListBox theme; Avalonia looks styles up by this key, so without it the
        /// derived control would find no template.
        /// </summary>
        protected override Type StyleKeyOverride => typeof(ListBox);
        ObservableCollection<DataItems> DataItemList = new ObservableCollection<DataItems>();

        private int _limitQuntity = 100;
        public CustomListBox()
        {
        }

        public void CountAdd(TransferItem listitem, EditedTransferWindow editWindow)
        {
            _EditWindow = editWindow;
            AddItem(listitem);
        }

        private void AddItem(TransferItem listitem)
        {
            var controlTmp = new DataItems()
            {
                Height = 40,
                Width = 675,
                Margin = new Thickness(0, 0, 0, 5)
            };

            var tbName = new TextBox();
            // Each entry is one text box whose text joins action, object path, message and
            // percentage, e.g. "Action: Upload, Name: /a.txt, Message: ok, Percentage: 50".
            tbName.Text = $"Action: {listitem.Action}, Name: {listitem.ObjPath}, Message: {listitem.Message}, Percentage: {listitem.Precentage}";
            Items.Add(tbName);
        }
        public void Clear()
        {
            DataItemList.Clear();
            Items.Clear();
        }

        public void refresh()
        {
            InvalidateVisual();
        }

        public void SetLimitQutity(int qutity)
        {
            _limitQuntity = qutity;
        }
    }
    public class DataItems : UserControl
    {
        public TransferItem _listItem;

        public DataItems()
        {
        }

        virtual public void LoadData()
        {
        }
        protected void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
           
        }
    }
}
