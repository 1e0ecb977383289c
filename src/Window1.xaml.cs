/*
 * Runs image files through editor actions from a main window. After the window renders and
 * registration is confirmed, SetupApplication creates the data folders under the common
 * application data folder and checks the editor by constructing PhotoshopHelper. It then fills the
 * tab strip with 5-by-3 grids of action buttons from the entity model and lists the pending queue.
 * Dropping files on a button stores Queue rows and thumbnails, and in move mode a staged copy goes
 * into the queue folder. Run_Click walks the rows in the order LoadQueue shows them, processes
 * each one, and deletes finished rows and their files. While an editor window is open, allowEdit
 * turns drops into action or icon assignments instead of queuing.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Data;
using System.Data.Objects;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using ActionRunner.Properties;
using Application = System.Windows.Forms.Application;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using ListBox = System.Windows.Controls.ListBox;
using MenuItem = System.Windows.Controls.MenuItem;
using Image = System.Windows.Controls.Image;
using DragEventArgs = System.Windows.DragEventArgs;

namespace ActionRunner
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : System.Windows.Window
    {
        /// <summary>
        /// Ends with a backslash, so queue IDs are appended directly. Row 12 gets
        /// ...\ActionRunner\Queue\12_thumb.jpg as its thumbnail and, in move mode with a .psd
        /// source, ...\Queue\12.psd as its staged file.
        /// </summary>
        string queueDirectory = string.Empty;
        /// <summary>
        /// The ActionRunner data folder itself, with no trailing separator, which is why LogError
        /// inserts one before the log file name.
        /// </summary>
        string recoveryDirectory = string.Empty;
        /// <summary>
        /// Holds the button icons named by ButtonID (.jpg or .png), the default button image, the
        /// directory and no-preview pictures, and the add-on action set file.
        /// </summary>
        string actionIconDirectory = string.Empty;
        string defaultIconDirectory = string.Empty;
        /// <summary>
        /// Set when the window starts closing, so a visibility change of the registration control
        /// during shutdown does not start SetupApplication.
        /// </summary>
        private bool disableApplicationSetup = false;
        IList<RecoveryItem> RecoveryList = new List<RecoveryItem>();

        /// <summary>
        /// True while an EditAction or EditTabs window opened from here is open. ImageDropped then
        /// assigns actions or icons instead of queuing files, and the two edit buttons refuse to
        /// open a second editor.
        /// </summary>
        public bool allowEdit = false;
        /// <summary>
        /// Set by the Stop button and read by Run_Click before each queue entry, so a stop takes
        /// effect after the entry in progress finishes.
        /// </summary>
        private bool cancelRun = false;
        PhotoshopHelper psHelper;
        NamingHelper namingHelper;
        /// <summary>
        /// Checked with string.Contains, so any extension that occurs inside this text passes. That
        /// includes partial ones such as .jp and the empty extension of a folder, which
        /// AddImagesToQueue relies on to queue directories.
        /// </summary>
        string fileExtensions = ".jpg.jpeg.psd.png.gif.ai.eps.svg.3fr.arw.srf.sr2.bay.crw.cr2.cap.tif.iiq.eip.dcs.dcr.drf.k25.kdc.tif.dng.erf.fff.mef.mos.mrw.nef.nrw.orf.ptx.pef.pxn.r3d.raf.raw.rw2.raw.rwl.dng.rwz.x3f.arw";
        ActionRunnerEntities actionRunnerEntities = new ActionRunnerEntities();
        /// <summary>
        /// Order value of the first of the three visible action tabs. It starts at 1, is changed
        /// only by the scroller tabs, and is reset when EditTabs closes.
        /// </summary>
        private int currentTabIndex = 1;
        /// <summary>
        /// Recomputed by each LoadTabs call as the active tab count minus two: the highest start
        /// position that still fills the three-tab window.
        /// </summary>
        private int maxTabIndex = 0;

        /// <summary>
        /// Matches DependencyObject.SetValue, so the progress bar's SetValue can be queued through
        /// the Dispatcher with a property and a boxed value.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, object value);

        public Window1()
        {
            InitializeComponent();
            // Setup waits for ContentRendered, so the window is on screen before registration is
            // checked or the editor is contacted.
            ContentRendered += VerifyRegistration;
            Closing += ApplicationClosing;
        }

        /// <summary>
        /// Unregistered users get a RegistrationControl in RegistrationCanvas, and setup is
        /// deferred until that control's visibility changes. Registered users go straight to
        /// SetupApplication.
        /// </summary>
        private void VerifyRegistration(object sender,EventArgs e)
        {
            var registration = new Registration();
            if (!registration.IsRegistered)
            {
                var r = new RegistrationControl();
                RegistrationCanvas.Width = 500;
                RegistrationCanvas.Height = 3000;
                r.Height = 3000;
                RegistrationCanvas.Children.Add(r);
                RegistrationCanvas.Visibility = Visibility.Visible;
                r.IsVisibleChanged += RegistrationControl_IsVisibleChanged;
            }
            else
            {
                SetupApplication();
            }
           

        }

        private void ApplicationClosing(object sender, CancelEventArgs e)
        {
            disableApplicationSetup = true;
        }

        /// <summary>
        /// Fires on any visibility change of the registration control, whether it was hidden after
        /// registering or as the window closes. It empties and collapses the canvas, then runs
        /// setup unless closing has begun.
        /// </summary>
        private void RegistrationControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            RegistrationCanvas.Children.RemoveRange(0, RegistrationCanvas.Children.Count);
            RegistrationCanvas.Height = 0;
            RegistrationCanvas.Width = 0;
            if(!disableApplicationSetup)
            {
                SetupApplication();
            }
        }

        public void SetupApplication()
        {
            // Folders are resolved first because later steps build paths from them: LoadAddOns and
            // LoadTabs read actionIconDirectory, and LoadQueue reads queueDirectory.
            LoadQueueDirectory();
            LoadRecoveryDirectory();
            LoadActionIconDirectory();
            // PhotoshopInstalled also creates psHelper, which LoadAddOns and every run use. If it
            // cannot be created, the window closes without loading tabs or the queue.
            if (PhotoshopInstalled())
            {
                ToggleImageResize();
                LoadTabs();
                LoadAddOns();
                LoadQueue();
                Thread.Sleep(3000);
                Activate();
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Constructing PhotoshopHelper is the test; any exception is logged, reported to the user
        /// and turned into false.
        /// </summary>
        private Boolean PhotoshopInstalled()
        {
            try
            {
                psHelper = new PhotoshopHelper();
                return true;
            }
            catch (Exception exception)
            {
                ErrorHelper(exception, "Adobe Photoshop installation could not be accessed on your machine, ActionRunner cannot operate without it. Please install Adobe Photoshop. Contact support if you have Adobe Photoshop installed and still receive this message.");
                return false;
            }

        }

        private void LoadRecoveryDirectory()
        {
            // An empty suffix yields the ActionRunner folder itself.
            recoveryDirectory = SetupDirectory("");
        }

        private void LoadQueueDirectory()
        {
            queueDirectory = SetupDirectory("\\Queue\\");
        }

        private void LoadActionIconDirectory()
        {
            actionIconDirectory = SetupDirectory("\\ActionIcons\\");
        }

        /// <summary>
        /// Builds CommonApplicationData + \ActionRunner + path and creates it if missing; for
        /// example, \Queue\ gives ...\ActionRunner\Queue\. A creation failure is logged and shown,
        /// and the built path is returned anyway, so callers may get a path that does not exist.
        /// </summary>
        private string SetupDirectory(string path)
        {
            try
            {


                path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\ActionRunner" +path;
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            catch (Exception exception)
            {
                ErrorHelper(exception, "ActionRunner Has Encountered an Error With SetupDirectories. Please contact support for help.");
            }
            return path;
        }

        #region TABS
        /// <summary>
        /// Loads the Tabs for the action buttons. 
        /// </summary>
        private void LoadTabs()
        {
            // Tab layout: index 0 is "<<", indexes 1 to 3 hold up to three action tabs, and ">>"
            // follows them (index 4 with three). A count of 5 means the scrollers already exist
            // and only the middle tabs are replaced.
            int itemsLoaded = actionTabControl.Items.Count;
            // Position of the tab being placed within the three-tab window, 1 to 3. This is also
            // its item index next to the << tab.
            int tabCount = 0;
            // With six active tabs maxTabIndex becomes 4, so Next can move currentTabIndex up to
            // 4, where the query below selects tabs with Order greater than 3.
            maxTabIndex = actionRunnerEntities.Tabs.Where(i => i.IsActive == true).Count();
            maxTabIndex = maxTabIndex - 2;
            // StoreWins reloads the tab rows from the database, so changes saved elsewhere replace
            // cached values before the visible window of tabs is picked.
            actionRunnerEntities.Refresh(RefreshMode.StoreWins, actionRunnerEntities.Tabs);
            // Picks up to three active tabs with Order above currentTabIndex minus one, sorted by
            // Order. For example, currentTabIndex 2 takes orders 2, 3 and 4 when they exist.
            var tabsToLoad = actionRunnerEntities.Tabs.Where(t => t.IsActive == true && t.Order>currentTabIndex -1).OrderBy(t => t.Order).Take(3);

          

            // Fewer than five items means the strip has not been fully built, so the << scroller
            // is added at index 0 here and >> at the end below.
            if (itemsLoaded < 5)
            {
                var back = new TabItem()
                {
                    Header = "<<",
                    AllowDrop = false
                };
                back.MouseLeftButtonUp += scroller_Back;
                actionTabControl.Items.Insert(0, back);
            }

            // ToList runs the query once, and each tab's grid is built before the tab item is
            // placed.
            foreach (Tab t in tabsToLoad.ToList())
            {
                tabCount++;
                var tab = new TabItem();
                tab.Content = LoadTabContent(t.TabID);
                tab.Header = t.Name;
                tab.AllowDrop = true;
                tab.DragEnter += newTab_DragEnter;
                // Replacement keeps the scrollers in place. Inserting at tabCount pushes the old
                // tab to tabCount + 1, which is then removed; for example, tabCount 2 inserts at 2
                // and drops the old item now at 3.
                if (itemsLoaded == 5)
                {
                    actionTabControl.Items.Insert(tabCount, tab);
                    actionTabControl.Items.RemoveAt(tabCount + 1);
                }
                else
                {
                    actionTabControl.Items.Add(tab);
                }
            }

            if (itemsLoaded < 5)
            {
                var next = new TabItem()
                {
                    Header = ">>",
                    AllowDrop = false
                };
                next.MouseLeftButtonUp += scroller_Next;
                actionTabControl.Items.Add(next);
            }
            // Keeps a scroller tab from staying selected after a reload by moving the selection to
            // the nearest action tab.
            if(actionTabControl.SelectedIndex==0)
            {
                actionTabControl.SelectedIndex = 1;
            }
            if (actionTabControl.SelectedIndex == 4)
            {
                actionTabControl.SelectedIndex = 3;
            }
        
        }

        /// <summary>
        /// Builds a fixed 440 by 420 grid of 15 ActionControls, five per row. A failure partway is
        /// reported, and the partly filled grid is still returned.
        /// </summary>
        private UniformGrid LoadTabContent(int tabID)
        {
            var ag = new UniformGrid();
            ag.Name = "ActionGrid_" + tabID;
            ag.Width = 440;
            ag.Height = 420;
            ag.Margin = new Thickness(0);
            ag.FlowDirection = System.Windows.FlowDirection.LeftToRight;
            ag.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            ag.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            ag.Columns = 5;
            ag.Rows = 3;
            try
            {
                for (int i = 0; i < 15; i++)
                {
                    // Button Order is 1-based in the database, while the ActionControl keeps the
                    // zero-based index i, which SaveActionToButton turns back with ButtonIndex +
                    // 1.
                    var actionItem = LoadActionItem(tabID, i + 1);

                    ag.Children.Add(new ActionControl(tabID, i, actionItem));
                }
            }
            catch (Exception exception)
            {
                ErrorHelper(exception, "ActionRunner Has Encountered an Error With LoadTabContent. Please contact support for help.");
            }
            return ag;
        }

        /// <summary>
        /// Starts from the default image. If a Button row exists at this tab and order, it copies
        /// the row's ID, action, set and stop-step flag and looks for an icon file named after the
        /// ButtonID. With no row, the item keeps the default image and no ButtonID is assigned
        /// here.
        /// </summary>
        private ActionItem LoadActionItem(Int64 tabID, int buttonOrderID)
        {
            // The default image path joins the action icon folder and the DefaultImage setting.
            BitmapImage tempImage = new BitmapImage(new Uri(this.actionIconDirectory + Settings.Default.DefaultImage, UriKind.RelativeOrAbsolute));
            // Matches on tab and 1-based order; when no row matches, the button stays empty.
            Button button = actionRunnerEntities.Buttons.Where(b => b.TabID == tabID && b.Order == buttonOrderID).FirstOrDefault();
           
            ActionItem actionItem = new ActionItem();
            actionItem.Image.Source = tempImage;
            if (button != null)
            {
                actionItem.ButtonID = button.ButtonID;
                actionItem.ActionName = button.Action;
                actionItem.ActionSetName = button.ActionSet;
                actionItem.IsStopStep = button.IsStopStep;
                
                if (File.Exists(actionIconDirectory + button.ButtonID + ".jpg"))
                {
                    actionItem.ImagePath = actionIconDirectory + button.ButtonID + ".jpg";
                    actionItem.Image.Source = new BitmapImage(new Uri(actionItem.ImagePath, UriKind.RelativeOrAbsolute));
                }
                // The .png check comes after the .jpg one, so when both files exist the .png icon
                // is shown.
                if (File.Exists(actionIconDirectory + button.ButtonID + ".png"))
                {
                    actionItem.ImagePath = actionIconDirectory + button.ButtonID + ".png";
                    actionItem.Image.Source = new BitmapImage(new Uri(actionItem.ImagePath, UriKind.RelativeOrAbsolute));
                }
               
            }
            // Drops on the icon go to ImageDropped, which finds the owning ActionControl through
            // the image's parents.
            actionItem.Image.Drop += ImageDropped;
            return actionItem;
        }

        #endregion
        
        /// <summary>
        /// Loads the add-on action set when Photoshop does not have it yet.
        /// </summary>
        private void LoadAddOns()
        {
            try
            {
                // A negative index is treated as missing. The set is searched both by file name
                // and by bare name, and the .atn file in the action icon folder is loaded only
                // when neither is found.
                if (psHelper.GetActionSetIndex("StudioActionsV4.0.atn") < 0)
                {
                    if (psHelper.GetActionSetIndex("StudioActionsV4.0") < 0)
                    {
                        psHelper.LoadActionSet(this.actionIconDirectory + "StudioActionsV4.0.atn");
                    }
                }
            }
            catch (Exception exception)
            {
                ErrorHelper(exception, "ActionRunner Has Encountered an Error With LoadAddOns. Please contact support for help.");
            }
        }


       
        /// <summary>
        /// Adds each dropped path as a Queue row for the button, makes its thumbnail, and in move
        /// mode moves the file into the queue folder, updating the progress bar after each file.
        /// Errors are caught per file so the rest still load, and the queue list is rebuilt at the
        /// end in every case.
        /// </summary>
        private void AddImagesToQueue(Array imageArray,ActionControl actionSelected)
        {
            string currentFile = string.Empty;

            // ButtonID 0 passes this check, which the AutoOpener drop depends on; only negative
            // IDs are turned away.
            if (actionSelected.ActionItem.ButtonID > -1)
            {
                // The bar runs from 0 to the file count, while the value set after each file is
                // its zero-based index, so it peaks at count minus one.
                ImagesLoading.Maximum = imageArray.Length;
                ImagesLoading.Minimum = 0;
                LoadingGrid1.Visibility = Visibility.Visible;
                UpdateProgressBarDelegate updatePbDelegate = ImagesLoading.SetValue;

                for (int i = 0; i < imageArray.Length; i++)
                {
                    try
                    {
                        currentFile = imageArray.GetValue(i).ToString();
                        var fileInfo = new FileInfo(currentFile);
                        // Folders have an empty extension and pass this check, since every string
                        // contains the empty string.
                        if (fileExtensions.Contains(fileInfo.Extension.ToLower()))
                        {
                            // add queue to database
                            Queue queue = new Queue()
                            {
                                QueueID = actionRunnerEntities.Queues.NextId(q=>q.QueueID),
                                ButtonID = actionSelected.ActionItem.ButtonID,
                                ImageName = fileInfo.Name,
                                OriginalPath = fileInfo.FullName,
                                IsPSD = saveAsPSD.IsChecked.Value,
                                IsCopy = TransferAsCopy.IsChecked.Value,
                                IsDirectory=false
                            };
                            // The row is saved before its thumbnail is made, so it exists with its
                            // QueueID when the thumbnail and staged file names are built from that
                            // ID.
                            actionRunnerEntities.AddToQueues(queue);
                            actionRunnerEntities.SaveChanges();
                            // An empty extension marks a folder. It is always treated as a copy,
                            // so its files are never moved, and the directory picture stands in
                            // for its thumbnail before the changed flags are saved.
                            if (fileInfo.Extension.ToLower() == string.Empty)
                            {
                                queue.IsDirectory = true;
                                queue.IsCopy = true;
                                CreateThumbnail(actionIconDirectory + "\\directory.png", queueDirectory + queue.QueueID+"_thumb.jpg");
                                actionRunnerEntities.SaveChanges();
                            }
                            else 
                            {
                                // Files the drawing library cannot open get the no-preview picture
                                // as their thumbnail instead.
                                try
                                {
                                    CreateThumbnail(fileInfo.FullName, queueDirectory + queue.QueueID + "_thumb.jpg");
                                }
                                catch
                                {
                                    CreateThumbnail(actionIconDirectory + "\\nopreview.png", queueDirectory + queue.QueueID + "_thumb.jpg");
                                }
                                // Move mode copies the file to queueDirectory + QueueID +
                                // extension and deletes the original only after the database is
                                // saved. For example, a .jpg queued as row 7 ends up as
                                // ...\Queue\7.jpg.
                                if (!queue.IsCopy)
                                {
                                    var path= queueDirectory + queue.QueueID + fileInfo.Extension;
                                    File.Copy(queue.OriginalPath, path);
                                    // Earlier copy-mode rows for the same source would otherwise
                                    // point at a file that is about to be deleted, so they are
                                    // redirected to the staged file.
                                    foreach (var q in actionRunnerEntities.Queues.Where(q => q.OriginalPath == fileInfo.FullName && q.IsCopy==true).AsEnumerable())
                                    {
                                        actionRunnerEntities.AttachTo("Queues",q);
                                        q.OriginalPath = path;
                                    }
                                    actionRunnerEntities.SaveChanges();
                                    File.Delete(queue.OriginalPath);
                                }
                                
                            }

                        }
                        else
                        {
                            System.Windows.MessageBox.Show(currentFile + "\nDoes not appear to be an image. It will not be added to the queue.\nPlease select only valid images to use with Action Runner");
                        }
                    }
                    catch (Exception exception)
                    {
                        // The same message is shown for any failure with this file, including copy
                        // and save errors; the exception itself goes to the log.
                        ErrorHelper(exception, currentFile + "\nDoes not appear to be an image. It will not be added to the queue.\nPlease select only valid images to use with Action Runner");
                    }

                    // Invoking the UI thread to update the progress bar
                    // Using the Dispatcher class to invoke
                    Dispatcher.Invoke(
                        updatePbDelegate,
                            DispatcherPriority.Background,
                                new object[] { RangeBase.ValueProperty, System.Convert.ToDouble(i) });
                    // Shows only the part of the path after the last backslash.
                    this.ImageProgessText.Text = "Loading... " + currentFile.Substring(currentFile.LastIndexOf("\\") + 1);
                    ImageProgessText.Refresh();
                }
                // Resets the loading overlay so a later run's progress starts from zero.
                LoadingGrid1.Visibility = Visibility.Hidden;
                ImagesLoading.Value = 0;
                ImageProgessText.Text = "";
            }
            else
            {
                System.Windows.MessageBox.Show("You must associate this button with an action before you can use it.","Button Not Customized");
            }
            // Runs even when the button has no action, so the list and count are always refreshed.
            LoadQueue();
        }

        /// <summary>
        /// Makes a 64 by 64 thumbnail. The source image is disposed after saving, since
        /// System.Drawing keeps a file opened by FromFile locked until then.
        /// </summary>
        public void CreateThumbnail(string originalImagePath,string newImagePath)
        {
            var image = System.Drawing.Image.FromFile(originalImagePath);
            var thumb = image.GetThumbnailImage(64, 64, null, new System.IntPtr());

            thumb.Save(newImagePath);
            image.Dispose();
            thumb.Dispose();
        }

        private void LoadQueue()
        {
            // The sort runs in memory after ToList: items not auto-open come first, stop steps
            // after plain actions within each group. Run_Click runs the queue in the same order.
            var queues = (from q in actionRunnerEntities.Queues
                          join b in actionRunnerEntities.Buttons
                          on q.ButtonID equals (decimal)b.ButtonID
                          select new { b, q }).ToList().OrderBy(o => o.b.IsAutoOpen).ThenBy(o => o.b.IsStopStep);

            // Reuses the QueueList already bound to the list box and clears it, so the binding
            // keeps the same collection; a new one is made only on the first load.
            QueueList queueItems = (QueueList)this.listbox0.DataContext;
            if (queueItems == null)
            {
                queueItems = new QueueList();
            }
            else
            {
                queueItems.Clear();
            }

            foreach (var queue in queues)
            {
                QueueItem qi = new QueueItem();
                // Thumbnail path written by AddImagesToQueue for this row.
                Uri uri = new Uri(queueDirectory + queue.q.QueueID + "_thumb.jpg", UriKind.RelativeOrAbsolute);
               
                qi.QueueID = queue.q.QueueID;
                qi.ActionName = queue.b.Action;
                qi.ActionSetName = queue.b.ActionSet;
                qi.OriginalLocation = queue.q.OriginalPath;
                // ImageType is fixed to .jpg here, so the thumbnail branch below is the one taken.
                qi.ImageType = ".jpg";
                qi.ImageName = queue.q.ImageName;
                qi.ImagePath = queue.q.OriginalPath;
                qi.CopyMethod = "Move";
                if (queue.q.IsCopy)
                {
                    qi.CopyMethod = "Copy";
                }
                qi.SaveMethod = "JPEG";
                if (queue.q.IsPSD)
                {
                    qi.SaveMethod = "PSD";
                }
                // Decoded at 100 by 100 pixels rather than at full size.
                qi.Image = new BitmapImage();
                qi.Image.BeginInit();
                qi.Image.DecodePixelHeight = 100;
                qi.Image.DecodePixelWidth = 100;
                if (qi.ImageType.ToLower() == ".jpg")
                {
                    qi.Image.UriSource = uri;
                }
                else
                {
                    qi.Image.UriSource = new Uri(this.actionIconDirectory + Settings.Default.DefaultImage, UriKind.RelativeOrAbsolute);
                }
                // OnLoad reads the file fully at EndInit, so the thumbnail file is not held open,
                // and CompleteQueue or Remove_Click can delete it later.
                qi.Image.CacheOption = BitmapCacheOption.OnLoad;
                qi.Image.EndInit();
                queueItems.Add(qi);
                this.listbox0.DataContext = queueItems;
                QueueCount.Text = listbox0.Items.Count.ToString();
            }
            listbox0.Refresh();
        }

        /// <summary>
        /// Only the first dropped file is used. It must be .jpg or .png, and the button must
        /// already have an action (ButtonID above 0). The file is copied to actionIconDirectory as
        /// ButtonID plus extension, and the button shows it at once.
        /// </summary>
        private void AddThumbnailToAction(Array imageArray, ActionControl buttonSelected)
        {
            try
            {
                var actionSelected = buttonSelected.ActionItem;
                var selectedImage = imageArray.GetValue(0).ToString();
                var fileInfo = new FileInfo(selectedImage);
                if (fileInfo.Extension.ToLower() == ".jpg" || fileInfo.Extension.ToLower() == ".png")
                {
                    if (actionSelected.ButtonID > 0)
                    {
                        var destinationImage = actionIconDirectory + actionSelected.ButtonID + fileInfo.Extension;
                        
                            // File.Copy without overwrite throws if the target exists, so any old
                            // icon with the same extension is removed first, and one with the other
                            // extension too, as a .png icon wins over a .jpg on reload.
                            if (File.Exists(destinationImage))
                            {
                                File.Delete(destinationImage);
                            }
                            File.Delete(actionIconDirectory + actionSelected.ButtonID + (fileInfo.Extension.ToLower() == ".jpg" ? ".png" : ".jpg"));
                            File.Copy(selectedImage, destinationImage);
                        
                        
                        // The displayed image is loaded from the dropped file itself, with OnLoad
                        // so that file is not kept open.
                        BitmapImage image = new BitmapImage();
                        image.BeginInit();
                        image.UriSource = new Uri(fileInfo.FullName, UriKind.RelativeOrAbsolute);
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        image.EndInit();
                        actionSelected.Image.Source = image;
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("ActionRunner buttons can be customized with a .jpg image once an action has been associated with them.\nPlease drag and drop an action onto this button before adding an image.\nContact support for more help.");
                    }
                }
                else if (actionSelected.ButtonID > 0)
                {
                    System.Windows.MessageBox.Show(selectedImage + "\nDoes not appear to be an valid image for ActionRunner buttons. Action Runner buttons require .jpg files only.\nPlease select only valid images to use with ActionRunner buttons.\nContact support for more help.");
                }
                else
                {
                    System.Windows.MessageBox.Show("ActionRunner buttons can be customized with a .jpg image once an action has been associated with them.\nPlease drag and drop an action onto this button before adding an image.\nContact support for more help."); 
                }
            }
            catch (Exception exception)
            {

                ErrorHelper(exception, "One of the images does not appear to be an valid image for ActionRunner buttons.  Action Runner buttons require .jpg files only.\nPlease select only valid images to use with ActionRunner buttons.\nContact support for more help.");
            }
        }

        /// <summary>
        /// GENERIC DROP EVENT THAT CAN PROCESS IMAGES
        /// FOR THE AUTOOPENER FOLDER/BUTTON
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AutoOpener_Drop(object sender, DragEventArgs e)
        {
            // A throwaway control with ButtonID 0 carries the drop into AddImagesToQueue, which
            // accepts 0. The queued rows then join to whichever Button row has ID 0.
            var ac = new ActionControl(0, 0, new ActionItem() { ButtonID = 0 });
            AddImagesToQueue((Array)e.Data.GetData(System.Windows.DataFormats.FileDrop), ac);
        }

        /// <summary>
        /// Handles the Click event of the Browse control.
        /// Allows users to set the output directory.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Browse_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The dialog result is not checked, so whatever SelectedPath holds is copied;
            // IsOutputSet later refuses a folder that does not exist.
            var browseFolder = new FolderBrowserDialog();
            browseFolder.ShowDialog();
            this.textBox1.Text = browseFolder.SelectedPath;
        }

        /// <summary>
        /// Handles the Click event of the Run control.
        /// Process the actions available to the end user.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Run_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Runs every queue entry through RunAction in LoadQueue's order and removes each one
            // that reports success; entries that fail stay queued. An exception stops the loop and
            // is shown. In every case the overlay is hidden and the Run button re-enabled
            // afterwards.
            if (IsValidToRun() == false)
                return;

            Button_Stop.Visibility = Visibility.Visible;
            // Cleared here so an earlier Stop does not cancel this run.
            cancelRun = false;
            try
            {
                var counter = 0;

                // Uses the same join and sort as LoadQueue, so the processing order matches the
                // list.
                var queues = (from q in actionRunnerEntities.Queues
                              join b in actionRunnerEntities.Buttons
                              on q.ButtonID equals (decimal)b.ButtonID
                              select new { b, q }).ToList().OrderBy(o => o.b.IsAutoOpen).ThenBy(o => o.b.IsStopStep);
                bool isSingleActionRun = false;

                // The bar's maximum is the number of queue entries, not the number of files inside
                // folders.
                DisplayProgress(queues.Count());

                // Records the act of processing the available images in accordance with the action
                // executed by the user
                foreach (var queue in queues.ToList())
                {
                    
                    // Checked before each entry. UpdateProgress pumps messages with DoEvents,
                    // which lets a Stop click be handled mid-run.
                    if (cancelRun == true)
                    {
                        break;
                    }
                    counter++;
                    UpdateProgress(counter,queues.Count(), queue.q.ImageName);

                    // Folder entries run on each top-level file whose extension passes
                    // fileExtensions, without subfolders. Only the last file's result is kept, so
                    // the folder is completed only if that file succeeded, and a folder with no
                    // matching files stays queued.
                    if (queue.q.IsDirectory)
                    {
                        isSingleActionRun = false;
                        string[] files = Directory.GetFiles(queue.q.OriginalPath, "*", SearchOption.TopDirectoryOnly);
                        foreach (string f in files)
                        {
                            FileInfo fi = new FileInfo(f);
                            if (fileExtensions.Contains(fi.Extension.ToLower()))
                            {
                                isSingleActionRun = RunAction(queue.q, queue.b, f);
                            }
                        }
                    }
                    else
                    {
                        isSingleActionRun = RunAction(queue.q, queue.b, string.Empty);
                    }
                    if (isSingleActionRun)
                    {
                        CompleteQueue(queue.q);
                    }
                    // The list shrinks as entries complete, so the count follows it.
                    QueueCount.Text = listbox0.Items.Count.ToString();
                }
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }

            HideProgress();
            Button_Run.IsEnabled = true;
            Button_Stop.Visibility = Visibility.Hidden;

            System.Windows.MessageBox.Show("Process Complete");
        }

        /// <summary>
        /// For folder entries imagePath overrides OriginalPath with the current file. In move mode
        /// the editor works on the staged copy in the queue folder rather than the original
        /// location. The queue row itself keeps its stored path.
        /// </summary>
        private bool RunAction(Queue queue, Button button, string imagePath)
        { 
            // Builds the export name in the chosen output folder, then calls ProcessDocument with
            // the button's action and flags and returns its result to Run_Click.
            namingHelper= new NamingHelper();

            var originalPath = queue.OriginalPath;
            if (imagePath != string.Empty) { originalPath = imagePath; }
            
                var fileInfo = new FileInfo(originalPath);
                var fileExportName = namingHelper.GetExportName(fileInfo, textBox1.Text + "\\", button.Action,queue.IsDirectory);
                if (!queue.IsCopy)
                {
                    // Folder entries are saved with IsCopy true, so only single files are switched
                    // to the staged copy here.
                    originalPath = queueDirectory + queue.QueueID + fileInfo.Extension;
                }
                // For auto-open and stop-step buttons, the source is first copied to the export
                // name, overwriting any existing file, before the action runs.
                if (button.IsAutoOpen || button.IsStopStep)
                {
                    File.Copy(originalPath, fileExportName,true);
                }
               return  psHelper.ProcessDocument(originalPath, button.Action, button.ActionSet, fileExportName, queue.IsPSD, button.IsStopStep, button.IsAutoOpen);

        }

        /// <summary>
        /// The finished entry is found in the displayed list by its QueueID, wherever it stands.
        /// </summary>
        private void CompleteQueue(Queue removeQueue)
        {
            // First throws if the ID is no longer listed; the database row is then looked up by
            // the same ID.
            var queues = listbox0.DataContext as QueueList;

            queues.Remove(queues.First(q => q.QueueID == removeQueue.QueueID));
            listbox0.DataContext = queues;
            var queue = actionRunnerEntities.Queues.Where(q => q.QueueID == removeQueue.QueueID).FirstOrDefault();
            File.Delete(queueDirectory + removeQueue.QueueID + "_thumb.jpg");
            // Move mode also removes the staged file. Its extension is taken from the stored
            // original path, the same way AddImagesToQueue named it.
            if (!queue.IsCopy)
            {
                File.Delete(queueDirectory + queue.QueueID + new FileInfo(queue.OriginalPath).Extension);
            }
            // Nothing here touches the source file, so copy-mode sources stay where they were.
            actionRunnerEntities.DeleteObject(queue);
            actionRunnerEntities.SaveChanges();
        }

        /// <summary>
        /// Sets the bar range to the entry count and brings the window forward for the run.
        /// </summary>
        private void DisplayProgress(int count)
        {
            // Setting the progress bar limits for progress
            this.ImagesLoading.Maximum = count;
            this.ImagesLoading.Minimum = 0;

            this.LoadingGrid1.Visibility = Visibility.Visible;
            this.Activate();

        }

        /// <summary>
        /// Writes "n of total" with the image name and sets the bar through the Dispatcher at
        /// Background priority. DoEvents then lets the UI repaint and handle clicks while the run
        /// keeps the UI thread busy.
        /// </summary>
        private void UpdateProgress(int counter,int count,string imageName)
        {
            UpdateProgressBarDelegate updatePbDelegate = ImagesLoading.SetValue;

            // Continuously updating progress
            this.ImageProgessText.Text="Proccessing..." + counter + " of " + count + "\r\n" + imageName;
            ImageProgessText.Refresh();

            // Updating progress bar

            Dispatcher.Invoke(
                updatePbDelegate,
                DispatcherPriority.Background,
                new object[] { RangeBase.ValueProperty, System.Convert.ToDouble(counter) });

            // to make things appear properly
            Application.DoEvents();

        }

        private void HideProgress()
        {
            LoadingGrid1.Visibility = Visibility.Hidden;
            // Clears the overlay and resets the bar to 0 for the next use.
            ImagesLoading.Value = 0;
            ImageProgessText.Text = "";
        }

        /// <summary>
        /// Deletes the whole queue folder with its thumbnails and staged files, then recreates it
        /// empty; queue rows in the database are left as they are.
        /// </summary>
        private void ClearQueueDirectory()
        {
            var path = queueDirectory;
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Hides Stop and disables Run until the loop ends; Run_Click re-enables Run after it
        /// breaks out.
        /// </summary>
        private void Button_Stop_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Button_Stop.Visibility = Visibility.Hidden;
            Button_Run.IsEnabled = false;
            cancelRun = true;
        }

        /// <summary>
        /// Hides the registration canvas without running setup.
        /// </summary>
        private void Continue_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            RegistrationCanvas.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// AutoOpener maps to a fixed item. Any other name drops its first six characters and
        /// splits the rest on '_' into tab and order; for example, a remainder of 3_5 loads tab 3,
        /// button order 5. Non-numeric parts make Convert.ToInt16 throw.
        /// </summary>
        private ActionItem GetSelectedAction(string actionSelected)
        {
            if (actionSelected == "AutoOpener")
            {
                return new ActionItem() { ActionName = "AutoOpener", ActionSetName = "@AUTOOPENER" };
            }
            else
            {
                var actionID = actionSelected.Remove(0, 6).Split('_');
                var tabID = Convert.ToInt16(actionID[0]);
                var buttonOrderID = Convert.ToInt16(actionID[1]);
                return LoadActionItem( tabID,buttonOrderID);
            }
        }

        /// <summary>
        /// Opens another EditAction only when edit mode is already on and the &lt;&lt; tab is not
        /// selected.
        /// </summary>
        public void EditAction_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (allowEdit == true && actionTabControl.SelectedIndex!=0)
            {
                var ea = new EditAction();
                ea.Owner = this;
                ea.Show();
            }
        }

        /// <summary>
        /// Writes the dropped action to the Button row at this control's tab and 1-based order,
        /// creating the row when the control has no ButtonID yet, then reloads the item and redraws
        /// the control. Locked tabs are refused.
        /// </summary>
        private void SaveActionToButton(ActionItem action, ActionControl actionControl)
        {
            var selectedTab = actionRunnerEntities.Tabs.Where(t => t.TabID == actionControl.GroupIndex).FirstOrDefault();
            // Looks up the tab by GroupIndex, which LoadTabContent set to the TabID.
            if (selectedTab.IsLocked == false)
            {

                bool stopStep = false;
                // Nothing in this method sets auto-open, so every button saved here has IsAutoOpen
                // false.
                Boolean isAutoOpen = false;
                // Stop steps are asked for only when the PromptStopSteps setting is on; otherwise
                // a re-saved button gets a false stop-step flag.
                if (Settings.Default.PromptStopSteps == true)
                {
                    var result = System.Windows.MessageBox.Show("Does this action require stop steps?", "Stop Steps", System.Windows.MessageBoxButton.YesNo);
                    if (result == System.Windows.MessageBoxResult.Yes)
                    {
                        stopStep = true;
                    }

                }

                Button button = new Button();
                // An existing row is reused when the control already carries a ButtonID, so
                // reassigning an action overwrites that row.
                if (actionControl.ActionItem.ButtonID > 0)
                {
                    button = actionRunnerEntities.Buttons.Where(b => b.ButtonID == actionControl.ActionItem.ButtonID).FirstOrDefault(); 
                }
                button.Action = action.ActionName;
                button.ActionSet = action.ActionSetName;
                button.IsStopStep = stopStep;
                button.IsAutoOpen = isAutoOpen;
                button.TabID = actionControl.GroupIndex;
                // Stores the 1-based order to match the lookup in LoadActionItem.
                button.Order = actionControl.ButtonIndex + 1;
                // A new Button keeps a ButtonID below 1 until NextId assigns one, and only then is
                // it added to the context.
                if (button.ButtonID < 1)
                {
                    button.ButtonID = actionRunnerEntities.Buttons.NextId(i => i.ButtonID);
                    actionRunnerEntities.AddToButtons(button);
                }
                actionRunnerEntities.SaveChanges();
                // Reloads from the database so the control picks up the new ID and any icon file
                // already named after it.
                var ai = LoadActionItem(actionControl.GroupIndex, actionControl.ButtonIndex + 1);

                actionControl.ActionItem = ai;
                actionControl.GenerateButton();
                actionControl.Refresh();
            }
            else
            {
                System.Windows.MessageBox.Show("This is a locked tab. Locked tabs cannot be customized. They can be hidden if you do not wish to use them.");
            }
        }

        public bool IsOutputSet()
        {
            // The output folder must already exist; nothing here creates it.
            if (!Directory.Exists(textBox1.Text))
            {
                System.Windows.MessageBox.Show("Please select a valid output location");
                return false;
            }
            return true;
        }

        public bool IsQueueLoaded()
        {
            if (listbox0.Items.Count <1)
            {
                System.Windows.MessageBox.Show("You must have at least one item to proccess.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks the output folder first, then the queue; only the first failure's message is
        /// shown.
        /// </summary>
        bool IsValidToRun()
        {
            if (!IsOutputSet())
            {
                return false;
            }
            if (!IsQueueLoaded())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Selects a tab when a drag passes over its header, so files or actions can be dropped on
        /// buttons of a tab not currently shown.
        /// </summary>
        private void newTab_DragEnter(object sender, DragEventArgs e)
        {
            actionTabControl.SelectedItem = (TabItem)sender;
        }

        /// <summary>
        /// Deletes every selected queue entry. In move mode, the staged file is first copied back
        /// to its original path, overwriting, and then deleted. All deletions are saved in one
        /// SaveChanges at the end.
        /// </summary>
        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            var queues = (QueueList)listbox0.ItemsSource;
            var index = -1;
            while (listbox0.SelectedItems.Count > 0)
            {
                index = listbox0.SelectedIndex;
                var queueID = queues[index].QueueID;

                var queue = actionRunnerEntities.Queues.Where(q => q.QueueID == queueID).FirstOrDefault();
                if (!queue.IsCopy)
                {
                    var fi = new FileInfo(queue.OriginalPath);
                    File.Copy(queueDirectory + queue.QueueID + fi.Extension, queue.OriginalPath,true);
                    File.Delete(queueDirectory + queue.QueueID + fi.Extension);
                }
                actionRunnerEntities.DeleteObject(queue);
                // The list entry and the database object are removed before the thumbnail file is
                // deleted.
                queues.RemoveAt(index);

                File.Delete(queueDirectory + queue.QueueID + "_thumb.jpg");

            }
            if (queues!=null)
            {
                QueueCount.Text = queues.Count.ToString();
            }

            actionRunnerEntities.SaveChanges();
        }

        /// <summary>
        /// Turns on edit mode and opens EditAction; closing it turns edit mode off. A second click
        /// while edit mode is on does nothing.
        /// </summary>
        private void EditSettings(object sender, RoutedEventArgs e)
        {
            if (allowEdit == false)
            {
                allowEdit = true;
                var ea = new EditAction();
                ea.Owner = this;
                ea.Closed += ea_Closed;
                ea.Show();
            }
        }

        void ea_Closed(object sender, EventArgs e)
        {
            allowEdit = false;
        }

        /// <summary>
        /// Logs the full exception, then shows the user only the given message.
        /// </summary>
        private void ErrorHelper(Exception ex,string userMessage)
        {
            LogError(ex);
            System.Windows.MessageBox.Show(userMessage,"ActionRunner Error");
        }

        private void LogError(Exception exception)
        {
            // Appends one line per error with the local time and the exception's ToString text.
            File.AppendAllText(recoveryDirectory + "\\ActionRunner.log", DateTime.Now + " " + exception + Environment.NewLine);
        }

        /// <summary>
        /// Scroller tabs react to mouse-up, and the tab control is disabled while the strip
        /// reloads. Next advances only while below maxTabIndex, then selects the last action tab,
        /// index 3.
        /// </summary>
        public void scroller_Next(object sender, EventArgs e)
        {
            actionTabControl.IsEnabled = false;
            if (currentTabIndex < maxTabIndex)
            {
                currentTabIndex++;
                LoadTabs();
            }
            actionTabControl.SelectedIndex = 3;
            actionTabControl.IsEnabled = true;
        }

        /// <summary>
        /// Back stops at position 1 and selects the first action tab.
        /// </summary>
        public void scroller_Back(object sender, EventArgs e)
        {
            actionTabControl.IsEnabled = false;
            if (currentTabIndex != 1)
            {
                currentTabIndex--;
                LoadTabs();
            }
            actionTabControl.SelectedIndex = 1;
            actionTabControl.IsEnabled = true;
        }

        /// <summary>
        /// Dropped data is either an ActionItem dragged from the editor or a file list. In edit
        /// mode, an ActionItem is saved to the button and files become its icon, except on the
        /// &lt;&lt; tab; otherwise the files are queued for this button.
        /// </summary>
        public void ImageDropped(object sender, DragEventArgs e)
        {
            // Depends on the layout of an Image inside a StackPanel inside the ActionControl; any
            // other nesting makes these casts throw.
            var ac = (ActionControl)((StackPanel)((Image)sender).Parent).Parent;
            var imageArray = (Array)e.Data.GetData(System.Windows.DataFormats.FileDrop);
            // Null when the drag carries no ActionItem, which sends the drop to the file branch.
            var actionItem = (ActionItem)e.Data.GetData(typeof(ActionItem));

            if (allowEdit == true)
            {
                if (actionTabControl.SelectedIndex != 0)
                {
                    if (actionItem != null)
                    {
                        SaveActionToButton(actionItem, ac);
                    }
                    else
                    {
                        AddThumbnailToAction(imageArray, ac);
                    }
                }
            }
            else
            {
                AddImagesToQueue(imageArray, ac);
                QueueCount.Text = listbox0.Items.Count.ToString();
            }
        }

        private void Options_Click(object sender, RoutedEventArgs e)
        {
            var o = new Options();
            o.Owner = this;
            o.Closed += Options_Closed;
            o.Show();

        }

        /// <summary>
        /// Reapplies the resize setting after the Options window may have changed it.
        /// </summary>
        void Options_Closed(object sender, EventArgs e)
        {
            ToggleImageResize();
        }

        /// <summary>
        /// Shows the size slider and its label only when AllowImageResize is set.
        /// </summary>
        private void ToggleImageResize()
        {
            if (Properties.Settings.Default.AllowImageResize == true)
            {
                this.slider1.Visibility = Visibility.Visible;
                this.ImageSizeLabel.Visibility = Visibility.Visible;
            }
            else
            {
                this.slider1.Visibility = Visibility.Hidden;
                this.ImageSizeLabel.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Tabs may have been added, hidden or reordered, so the strip goes back to the first
        /// position and reloads.
        /// </summary>
        void EditTabs_Closed(object sender, EventArgs e)
        {
            currentTabIndex = 1;
            allowEdit = false;
            LoadTabs();
        }

        /// <summary>
        /// Follows the same one-editor rule as EditSettings, with the tab strip reloaded when the
        /// editor closes.
        /// </summary>
        private void Button_EditTabs_Click(object sender, RoutedEventArgs e)
        {
            if (allowEdit == false)
            {
                allowEdit = true;
                var et = new EditTabs();
                et.Owner = this;
                et.Closed += EditTabs_Closed;
                et.Show();
            }
        }
    }
    
}
