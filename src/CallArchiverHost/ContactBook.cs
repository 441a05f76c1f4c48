/*
 * A contact picker form whose list, when activated, appends each selected row's Tag to the
 * addresses text box.
 */
namespace CallArchiverHost
{
	using System;
	using System.Windows.Forms;

	/// <summary>
	/// The contact book that SendSMS fills and shows. Choosing a contact adds its "Name &lt;number&gt;"
	/// tag to the addresses box, "; "-separated; SendSMS copies the box back when it closes.
	/// </summary>
	public class ContactBook : Form
	{
		public ListView contactlist;
		public TextBox addresses;

		public ContactBook()
		{
			InitializeComponent();
		}

		void ContactlistItemActivate(object sender, EventArgs e)
		{
			foreach (ListViewItem item in contactlist.SelectedItems)
			{
				// Trailing spaces and semicolons go first so separators never double: "A <1>; "
				// becomes "A <1>", then "A <1>; B <2>"; an empty box takes the tag alone.
				string text = addresses.Text.Trim().TrimEnd(';');
				addresses.Text = (text.Length > 0 ? text + "; " : "") + item.Tag;
			}
		}

		#region Windows Forms Designer generated code
		private void InitializeComponent()
		{
			this.contactlist = new System.Windows.Forms.ListView();
			this.addresses = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// contactlist
			// 
			this.contactlist.Columns.Add("Name", 200);
			this.contactlist.Columns.Add("Type", 40);
			this.contactlist.Columns.Add("Number", 140);
			this.contactlist.FullRowSelect = true;
			this.contactlist.Location = new System.Drawing.Point(5, 5);
			this.contactlist.Name = "contactlist";
			this.contactlist.Size = new System.Drawing.Size(400, 200);
			this.contactlist.TabIndex = 0;
			this.contactlist.View = System.Windows.Forms.View.Details;
			this.contactlist.ItemActivate += new System.EventHandler(this.ContactlistItemActivate);
			// 
			// addresses
			// 
			this.addresses.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
			this.addresses.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
			this.addresses.Location = new System.Drawing.Point(5, 211);
			this.addresses.Name = "addresses";
			this.addresses.Size = new System.Drawing.Size(400, 20);
			this.addresses.TabIndex = 1;
			// 
			// ContactBook
			// 
			this.ClientSize = new System.Drawing.Size(410, 236);
			this.Controls.Add(this.contactlist);
			this.Controls.Add(this.addresses);
			this.Name = "ContactBook";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Contacts";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
