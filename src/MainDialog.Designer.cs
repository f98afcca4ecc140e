namespace Welnemex.K3000UninstallCleanUpUtility
{
	partial class MainDialog
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.Button _okButton;
		private System.Windows.Forms.Button _cancelButton;
		private System.Windows.Forms.CheckBox _removeProgramFilesCheckBox;
		private System.Windows.Forms.CheckBox _removeRegistrySettingsCheckBox;
		private System.Windows.Forms.CheckBox _removeUserDataCheckBox;
		private System.Windows.Forms.TextBox _instructionsTextBox;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose( bool disposing )
		{
			if ( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( MainDialog ) );
			this._okButton = new System.Windows.Forms.Button();
			this._cancelButton = new System.Windows.Forms.Button();
			this._removeProgramFilesCheckBox = new System.Windows.Forms.CheckBox();
			this._removeRegistrySettingsCheckBox = new System.Windows.Forms.CheckBox();
			this._removeUserDataCheckBox = new System.Windows.Forms.CheckBox();
			this._instructionsTextBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// _okButton
			// 
			this._okButton.Location = new System.Drawing.Point( 425, 132 );
			this._okButton.Name = "_okButton";
			this._okButton.Size = new System.Drawing.Size( 75, 23 );
			this._okButton.TabIndex = 0;
			this._okButton.Text = "&OK";
			this._okButton.UseVisualStyleBackColor = true;
			this._okButton.Click += new System.EventHandler( this._okButton_Click );
			// 
			// _cancelButton
			// 
			this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._cancelButton.Location = new System.Drawing.Point( 425, 161 );
			this._cancelButton.Name = "_cancelButton";
			this._cancelButton.Size = new System.Drawing.Size( 75, 23 );
			this._cancelButton.TabIndex = 1;
			this._cancelButton.Text = "&Cancel";
			this._cancelButton.UseVisualStyleBackColor = true;
			this._cancelButton.Click += new System.EventHandler( this._cancelButton_Click );
			// 
			// _removeProgramFilesCheckBox
			// 
			this._removeProgramFilesCheckBox.AutoSize = true;
			this._removeProgramFilesCheckBox.Location = new System.Drawing.Point( 13, 123 );
			this._removeProgramFilesCheckBox.Name = "_removeProgramFilesCheckBox";
			this._removeProgramFilesCheckBox.Size = new System.Drawing.Size( 226, 17 );
			this._removeProgramFilesCheckBox.TabIndex = 2;
			this._removeProgramFilesCheckBox.Text = "Remove all Welnemex 3000 application files.";
			this._removeProgramFilesCheckBox.UseVisualStyleBackColor = true;
			this._removeProgramFilesCheckBox.CheckedChanged += new System.EventHandler( this.OptionControl_CheckChanged );
			// 
			// _removeRegistrySettingsCheckBox
			// 
			this._removeRegistrySettingsCheckBox.AutoSize = true;
			this._removeRegistrySettingsCheckBox.Location = new System.Drawing.Point( 13, 146 );
			this._removeRegistrySettingsCheckBox.Name = "_removeRegistrySettingsCheckBox";
			this._removeRegistrySettingsCheckBox.Size = new System.Drawing.Size( 230, 17 );
			this._removeRegistrySettingsCheckBox.TabIndex = 3;
			this._removeRegistrySettingsCheckBox.Text = "Remove all Welnemex 3000 Registry Settings";
			this._removeRegistrySettingsCheckBox.UseVisualStyleBackColor = true;
			this._removeRegistrySettingsCheckBox.CheckedChanged += new System.EventHandler( this.OptionControl_CheckChanged );
			// 
			// _removeUserDataCheckBox
			// 
			this._removeUserDataCheckBox.AutoSize = true;
			this._removeUserDataCheckBox.Location = new System.Drawing.Point( 13, 169 );
			this._removeUserDataCheckBox.Name = "_removeUserDataCheckBox";
			this._removeUserDataCheckBox.Size = new System.Drawing.Size( 141, 17 );
			this._removeUserDataCheckBox.TabIndex = 4;
			this._removeUserDataCheckBox.Text = "Remove User Data Files";
			this._removeUserDataCheckBox.UseVisualStyleBackColor = true;
			this._removeUserDataCheckBox.CheckedChanged += new System.EventHandler( this._removeUserDataCheckBox_CheckedChanged );
			// 
			// _instructionsTextBox
			// 
			this._instructionsTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this._instructionsTextBox.Location = new System.Drawing.Point( 13, 9 );
			this._instructionsTextBox.Multiline = true;
			this._instructionsTextBox.Name = "_instructionsTextBox";
			this._instructionsTextBox.ReadOnly = true;
			this._instructionsTextBox.Size = new System.Drawing.Size( 487, 108 );
			this._instructionsTextBox.TabIndex = 5;
			this._instructionsTextBox.Text = "TEXT HERE";
			this._instructionsTextBox.WordWrap = false;
			// 
			// MainDialog
			// 
			this.AcceptButton = this._okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this._cancelButton;
			this.ClientSize = new System.Drawing.Size( 512, 196 );
			this.Controls.Add( this._instructionsTextBox );
			this.Controls.Add( this._removeUserDataCheckBox );
			this.Controls.Add( this._removeRegistrySettingsCheckBox );
			this.Controls.Add( this._removeProgramFilesCheckBox );
			this.Controls.Add( this._cancelButton );
			this.Controls.Add( this._okButton );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ( (System.Drawing.Icon) ( resources.GetObject( "$this.Icon" ) ) );
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MainDialog";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Welnemex 3000 Uninstall Clean Up Utility";
			this.ResumeLayout( false );
			this.PerformLayout();
		}

		#endregion
	}
}
