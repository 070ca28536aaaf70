using System;
using Sollaza.Controls;
using System.Windows.Forms;
using System.Threading;

namespace Sollaza.DiskAware.CheckForUpdates
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			TaskDialog taskDialog = new TaskDialog
			{
				AllowDialogCancellation = true,
				CanBeMinimized = true,
				Caption = Properties.Resources.CheckingForUpdatesCaption,
				MainInstruction = Properties.Resources.CheckingForUpdatesMainInstruction,
				ProgressBarStyle = TaskDialog.ProgressBarStyles.Marquee,
				CommonButtons = TaskDialog.CommonButtonTypes.Cancel
			};

			taskDialog.DialogConstructed += new EventHandler<TaskDialogEventArgs>(taskDialog_DialogConstructed);
			taskDialog.DialogCreated += new EventHandler<TaskDialogEventArgs>(taskDialog_DialogCreated);
			taskDialog.ButtonClick += new EventHandler<TaskDialogButtonClickEventArgs>(taskDialog_ButtonClick);
			taskDialog.Show();
		}

		static void taskDialog_ButtonClick(object sender, TaskDialogButtonClickEventArgs e)
		{
			if (e.ButtonID == (int)DialogResult.Cancel)
			{
				// The update handlers read this flag on the worker thread to skip their result
				// dialogs after a cancel.
				_cancelled = true;
				// Disable the button to prevent multiple clicks.
				e.Window.SetButtonEnabled(DialogResult.Cancel, false);
			}
		}

		static bool _cancelled = false;
		static TaskDialogWindow _taskDialogWindow;

		#region Check for updates thread
		static void CheckForUpdatesThreadStart()
		{
			// DiskAware's product ID.
			using (ProductUpdateWatcher watcher = new ProductUpdateWatcher(new Guid("194aa4ce-5a97-47b4-98ea-5a6901144bec")))
			{
				// Put the watcher into the Tag property so that it's accessible later.
				_taskDialogWindow.Tag = watcher;

				watcher.ProductUpdateAvailable += new EventHandler<ProductUpdateEventArgs>(productUpdateWatcher_ProductUpdateAvailable);
				watcher.NoProductUpdatesAvailable += new EventHandler<EventArgs>(productUpdateWatcher_NoProductUpdatesAvailable);

				bool retry = false;

				// Only a missing connection followed by Retry loops again. Any other error is
				// reported once and the loop ends.
				do
				{
					retry = false;

					try
					{
						watcher.CheckForUpdatesNow();
					}
					catch (NoInternetConnectionException)
					{
						// No internet connection. Let the user know.
						TaskDialog dialog = new TaskDialog
						{
							MainInstruction = Properties.Resources.NotConnectedMainInstruction,
							Content = Properties.Resources.NotConnectedContent,
							Caption = Properties.Resources.GenericErrorCaption,
							CommonButtons = TaskDialog.CommonButtonTypes.Retry | TaskDialog.CommonButtonTypes.Cancel,
							CommonIcon = TaskDialog.CommonIconTypes.Error,
							AllowDialogCancellation = true
						};

						// Only the Retry button repeats the check. Cancel or closing the dialog ends
						// the loop. The progress dialog stays open for a retry's result, and a cancel
						// is only the user's own.
						if (dialog.Show().SelectedButtonID == (int)DialogResult.Retry)
						{
							retry = true;
						}
						else
						{
							_taskDialogWindow.ClickButton(DialogResult.Cancel);
						}
					}
					catch (Exception ex)
					{
						_taskDialogWindow.ClickButton(DialogResult.Cancel);

						// Generic error. Let the user know.
						TaskDialog dialog = new TaskDialog
						{
							MainInstruction = Properties.Resources.GenericErrorMainInstruction,
							Content = ex.Message,
							Caption = Properties.Resources.GenericErrorCaption,
							CommonButtons = TaskDialog.CommonButtonTypes.OK,
							CommonIcon = TaskDialog.CommonIconTypes.Error,
							AllowDialogCancellation = true
						};

						dialog.Show();
					}
				} while (retry);
			}
		}

		#endregion

		static void taskDialog_DialogCreated(object sender, TaskDialogEventArgs e)
		{
			// The check runs on its own thread so the blocking call does not hold up the thread
			// showing the progress dialog. It uses _taskDialogWindow, which DialogConstructed must
			// already have stored.
			Thread thread = new Thread(new ThreadStart(CheckForUpdatesThreadStart));
			thread.Start();
		}

		static void taskDialog_DialogConstructed(object sender, TaskDialogEventArgs e)
		{
			_taskDialogWindow = e.Window;
			// Force the progress bar into animated mode.
			e.Window.StartProgressBarMarquee(25);
		}

		static void productUpdateWatcher_NoProductUpdatesAvailable(object sender, EventArgs e)
		{
			// Once the user has cancelled, a late result is dropped instead of being shown.
			if (_cancelled)
				return;

			TaskDialog dialog = new TaskDialog
			{
				MainInstruction = Properties.Resources.NoUpdatesMainInstruction,
				Caption = Properties.Resources.GenericCaption,
				CommonButtons = TaskDialog.CommonButtonTypes.OK,
				CommonIcon = TaskDialog.CommonIconTypes.Information,
				AllowDialogCancellation = true
			};

			// The progress window owns the result dialog. It is cancelled only after the user
			// dismisses the result.
			dialog.Show(_taskDialogWindow);

			// Okay clicked.
			_taskDialogWindow.ClickButton(DialogResult.Cancel);
		}

		static void productUpdateWatcher_ProductUpdateAvailable(object sender, ProductUpdateEventArgs e)
		{
			if (_cancelled)
				return;
			
			TaskDialog dialog = new TaskDialog
			{
				Caption = Properties.Resources.GenericCaption,
				MainInstruction = Properties.Resources.NewVersionMainInstruction,
				Content = String.Format(e.IsFree ? Properties.Resources.NewFreeVersionContent : Properties.Resources.NewPaidVersionContent, e.UpdateUrl),
				CommonButtons = TaskDialog.CommonButtonTypes.Cancel,
				CommonIcon = TaskDialog.CommonIconTypes.Information,
				AllowDialogCancellation = true,
				EnableHyperlinks = true
			};

			dialog.HyperlinkClick += new EventHandler<TaskDialogHyperlinkClickEventArgs>(dialog_HyperlinkClick);

			dialog.CustomButtons.Add(DialogResult.Yes, Properties.Resources.MoreInformationButton);

			// DialogResult.Yes is the ID given to the More information button added above.
			if (dialog.Show(_taskDialogWindow).SelectedButtonID == (int)DialogResult.Yes)
			{
				// Opens the update URL with the shell's default handler.
				System.Diagnostics.Process.Start(e.UpdateUrl);
			}

			// Cancel to terminate.
			_taskDialogWindow.ClickButton(DialogResult.Cancel);
		}

		static void dialog_HyperlinkClick(object sender, TaskDialogHyperlinkClickEventArgs e)
		{
			// Opens the link with the shell's default handler, as the More information button does.
			System.Diagnostics.Process.Start(e.HRef);
		}
	}
}
