/*
 * Drives the migration from a Yes/No dialog. Yes runs the migration and closes the form, No asks
 * for confirmation before closing, and errors reported through the exception helper are appended
 * to a log file.
 */
using CommonHelpers;
using System;
using System.Windows.Forms;

namespace DORTAFEN.Migration
{
    public partial class MigrationForm : Form
    {
        public MigrationForm()
        {
            InitializeComponent();
            // Routes ExceptionHelper logging into Log, which appends the text to the log file as
            // given.
            ExceptionHelper.LogMethod = Log;
        }

        public static void Log(string text)
        {
            System.IO.File.AppendAllText(@"c:\migrationerrors.log", text);
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // The Yes button carries DialogResult.OK. Resetting it here keeps the form open while
            // the migration runs, and disabling both buttons blocks a second click.
            this.DialogResult = DialogResult.None;
            this.btnOk.Enabled = false;
            this.btnCancel.Enabled = false;

            try
            {
                if (MigrationHelper.Migrate())
                {

                    MessageBox.Show("Database migration is successfull.");
                    this.DialogResult = DialogResult.OK;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.LogError(ex);
            }

            // The form closes with OK whatever the migration returned or threw.
            base.DialogResult = System.Windows.Forms.DialogResult.OK;
            base.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            const string message = "Database Migration is incomplete while exiting!";
            const string caption = "Confirmation";
            var result = MessageBox.Show(message, caption,
                                         MessageBoxButtons.YesNo,
                                         MessageBoxIcon.Question);
            // Choosing No in the confirmation leaves the dialog open.
            if (result == DialogResult.Yes)
            {
                base.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                base.Close();
            }
        }
    }
}
