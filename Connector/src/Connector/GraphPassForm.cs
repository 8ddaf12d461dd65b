/*
 * Hosts a WPF graphical password window inside a maximized Windows Forms dialog through an
 * ElementHost. Each PasswordChanged event asks the window to evaluate the password. A null result
 * keeps the dialog open. A non-null result is stored for the Password property and closes the
 * dialog with DialogResult OK.
 */
#region using

using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

using Timer = System.Windows.Forms.Timer;

#endregion

namespace Connector
{
  public class GraphPassForm : Form
  {
    private IContainer components;
    private ElementHost elementHost1;
    private GraphicalPassword.GraphicalPasswordLoginWindow graphicalPasswordWindow1;
    private string _password;

    public string Password
    {
      get { return _password; }
    }


    public GraphPassForm()
    {
      InitializeComponent();
    }

    private void graphicalPasswordWindow1_PasswordSet(object sender, EventArgs e)
    {
      // The password is set once enough cells are chosen.
      _password = graphicalPasswordWindow1.EvaluatePassword();
      // Null keeps the dialog open for more input, and Password then still returns null.
      if (_password == null)
      {
        return;
      }
      // DialogResult is set before Close so a ShowDialog caller sees OK.
      DialogResult = DialogResult.OK;
      Close();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    ///  Required method for Designer support - do not modify 
    ///  the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
      this.graphicalPasswordWindow1 = new GraphicalPassword.GraphicalPasswordLoginWindow();
      this.SuspendLayout();
      // 
      // elementHost1
      // 
      this.elementHost1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.elementHost1.Location = new System.Drawing.Point(0, 0);
      this.elementHost1.Name = "elementHost1";
      this.elementHost1.Size = new System.Drawing.Size(678, 443);
      this.elementHost1.TabIndex = 0;
      this.elementHost1.Text = "elementHost1";
      this.elementHost1.Child = this.graphicalPasswordWindow1;
      this.graphicalPasswordWindow1.PasswordChanged += new System.EventHandler(this.graphicalPasswordWindow1_PasswordSet);
      // 
      // GraphPassForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(678, 443);
      this.Controls.Add(this.elementHost1);
      this.Name = "GraphPassForm";
      this.Text = "GraphPassForm";
      this.WindowState = FormWindowState.Maximized;
      this.ResumeLayout(false);
    }

  }
}
