/*
 * Shows the network adapters reported by NetworkcardHandler in a modal dialog and returns the one
 * the user confirms. The constructor collects the adapters into _NicList and stores any
 * preselected match in the static _SelectedNic. The Load handler then fills the drop-down with the
 * adapter names, and the confirm button copies the chosen adapter back. ShowSelectNicDialog reads
 * _SelectedNic after ShowDialog returns, so closing without confirming yields the preselected
 * adapter if it was found, otherwise null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net.NetworkInformation;

using ET9300Utilities;


public class SelectNetworkCardDialog : Form
{

    #region "methods"
    /// <summary>
    /// Static so ShowSelectNicDialog can read the result after the instance is disposed. Each
    /// constructor call resets it, so only the latest dialog's result is kept.
    /// </summary>
    private static NetworkInterface _SelectedNic = null;
    /// <summary>
    /// The list order matches the item order of both the list view and the combo box, so the
    /// combo's SelectedIndex can index straight into this list.
    /// </summary>
    private List<NetworkInterface> _NicList = null;

    public SelectNetworkCardDialog(NetworkInterface preselectNic)
    {
        
        InitializeComponent();
        listViewNics = new System.Windows.Forms.ListView();
        _SelectedNic = null;

        _NicList = new List<NetworkInterface>();
        NetworkcardHandler[] netWorkCards = NetworkcardHandler.GetNetworkcards();
        foreach (var x in netWorkCards)
        {
            _NicList.Add(x.Nic);
        }

        for (Int32 i = 0; i < _NicList.Count; i++)
        {
            // The adapter Id becomes the item key (its Name), which ApplySelection matches against
            // Id; the adapter Name is the displayed text.
            listViewNics.Items.Add(_NicList[i].Id, _NicList[i].Name, string.Empty);

            if (preselectNic != null && preselectNic == _NicList[i])
            {
                listViewNics.Items[listViewNics.Items.Count - 1].Selected = true;
                _SelectedNic = _NicList[i];
            }
        }

        //Preselect the first nic in the list
        if ((listViewNics.SelectedItems == null || listViewNics.SelectedItems.Count == 0) &&
             listViewNics.Items.Count > 0)
            listViewNics.Items[0].Selected = true;

    }

    public static NetworkInterface ShowSelectNicDialog(NetworkInterface preselectNic)
    {

        using (SelectNetworkCardDialog dlg = new SelectNetworkCardDialog(preselectNic))
        {
            dlg.StartPosition = FormStartPosition.CenterParent;
            dlg.ShowDialog();
            // If no adapter matched the preselection and none was confirmed, this is null.
            return _SelectedNic;
        }

    }


    private void ApplySelection()
    {
        if (listViewNics.SelectedItems != null && listViewNics.SelectedItems.Count > 0)
        {
            for (Int32 x = 0; x < _NicList.Count; x++)
            {
                // Only the first selected item counts. The loop keeps running after Close, so if
                // two adapters shared an Id, the later one would win.
                if (listViewNics.SelectedItems[0].Name == _NicList[x].Id)
                {
                    _SelectedNic = _NicList[x];

                    this.Close();
                }

            }

        }

    }

    private void listViewNics_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
    {
        // Enter and Space confirm. Escape closes without touching _SelectedNic, so the
        // preselection or null stands.
        if ((e.KeyCode == System.Windows.Forms.Keys.Return) || (e.KeyCode == System.Windows.Forms.Keys.Space))
        {
            ApplySelection();
        }
        else if (e.KeyCode == System.Windows.Forms.Keys.Escape)
        {
            this.Close();
        }
    }

    private void listViewNics_DoubleClick(object sender, EventArgs e)
    {
        ApplySelection();
    }

    #endregion

    #region "windows designed form code "
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    private System.Windows.Forms.ListView listViewNics;
    private System.Windows.Forms.ComboBox cmb_NetWorkCardList;
    private System.Windows.Forms.Button btn_Sure;
    private System.Windows.Forms.ColumnHeader columnName;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {

        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// This method is required for Windows Forms designer support.
    /// Do not change the method contents inside the source code editor. The Forms designer might
    /// not be able to load this method if it was changed manually.
    /// </summary>
    private void InitializeComponent()
    {
            this.cmb_NetWorkCardList = new System.Windows.Forms.ComboBox();
            this.btn_Sure = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // cmb_NetWorkCardList
            // 
            this.cmb_NetWorkCardList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmb_NetWorkCardList.FormattingEnabled = true;
            this.cmb_NetWorkCardList.Location = new System.Drawing.Point(12, 12);
            this.cmb_NetWorkCardList.Name = "cmb_NetWorkCardList";
            this.cmb_NetWorkCardList.Size = new System.Drawing.Size(260, 20);
            this.cmb_NetWorkCardList.TabIndex = 2;
            // 
            // btn_Sure
            // 
            this.btn_Sure.Location = new System.Drawing.Point(99, 59);
            this.btn_Sure.Name = "btn_Sure";
            this.btn_Sure.Size = new System.Drawing.Size(75, 23);
            this.btn_Sure.TabIndex = 3;
            this.btn_Sure.Text = "确定";
            this.btn_Sure.UseVisualStyleBackColor = true;
            this.btn_Sure.Click += new System.EventHandler(this.btn_Sure_Click);
            // 
            // SelectNetworkCardDialog
            // 
            this.ClientSize = new System.Drawing.Size(284, 94);
            this.Controls.Add(this.btn_Sure);
            this.Controls.Add(this.cmb_NetWorkCardList);
            this.Name = "SelectNetworkCardDialog";
            this.Load += new System.EventHandler(this.SelectNetworkCardDialog_Load);
            this.ResumeLayout(false);

    }
        #endregion
        #endregion

        private static string selectNetWorkName;
        private void SelectNetworkCardDialog_Load(object sender, EventArgs e)
        {
            List<string> netWorkCardName = new List<string>();
            foreach (NetworkInterface networkInterface in _NicList)
            {
                netWorkCardName.Add(networkInterface.Name);
            }
            // The names are bound in _NicList order, so combo index i is adapter i.
            cmb_NetWorkCardList.DataSource = netWorkCardName;
            // The combo starts on the preselected adapter, so confirming keeps it.
            if (_SelectedNic != null)
                cmb_NetWorkCardList.SelectedIndex = _NicList.IndexOf(_SelectedNic);
        }

        private void btn_Sure_Click(object sender, EventArgs e)
        {
            // The range check skips an index of -1, which occurs when there are no adapters; in
            // that case the earlier value is kept.
            if (cmb_NetWorkCardList.SelectedIndex >= 0 && cmb_NetWorkCardList.SelectedIndex < _NicList.Count)
                _SelectedNic = _NicList[cmb_NetWorkCardList.SelectedIndex];
            this.Close();
        }
    }
