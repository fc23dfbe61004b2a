/*
 * Runs a Windows Forms window that loads a category RSS feed on a background worker, groups the
 * feed's items into series by their shortened titles, and lets the user download or stream each
 * episode's audio enclosure. Checking a category radio button clears nameDictionary and
 * rssItemsArray and starts feedLoader. Its completion handler fills both collections and lists the
 * series in TitleListView. Selecting a series lists its episodes in ItemsListView. Double-clicking
 * an episode queues it in DownloadListView, whose Items collection DownloadManager also holds.
 * Selecting an episode while nothing is playing hands its enclosure URL to StreamPlayer. Downloads
 * and playback both take cookies built from the email and password boxes, and an item added to the
 * system menu opens an about box.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Argotic.Syndication;
using FeedDownloader;
using FeedDownloader.PlayStream;
using FeedDownloader.Resources;

namespace FeedDownloader {
    /// <summary>
    /// The form owns every piece of state named in the fields below, and all of its handlers run on
    /// the UI thread except FeedLoaderWorker.
    /// </summary>
    public class MainForm : Form {
        #region constants
        /// <summary>
        /// Window message that WndProc watches for, so it can catch clicks on the system-menu item
        /// added in the constructor.
        /// </summary>
        public const int WM_SYSCOMMAND = 274;
        /// <summary>
        /// InsertMenu flag meaning the position argument is a zero-based index into the menu.
        /// </summary>
        public const int MF_BYPOSITION = 1024;
        public const int MF_SEPARATOR = 2048;
        /// <summary>
        /// Command id given to the added system-menu item; WndProc compares WParam against it.
        /// </summary>
        public const int IDM_ABOUTBOX = 4097;
        #endregion

        #region private field
        /// <summary>
        /// Feeds are fetched here off the UI thread; its handlers are attached in OnLoad rather
        /// than in InitializeComponent.
        /// </summary>
        private BackgroundWorker feedLoader = new BackgroundWorker();
        /// <summary>
        /// Written by FeedLoaderWorker on the worker thread and read by
        /// FeedLoaderRunWorkerCompleted once the worker finishes.
        /// </summary>
        private RssFeed feed;
        /// <summary>
        /// Series keys in the order they were first seen in the feed; the title list and the search
        /// filter are rebuilt from it.
        /// </summary>
        private ArrayList rssItemsArray = new ArrayList();
        /// <summary>
        /// Maps a series key from GetTitleName to its items, with later feed items inserted ahead
        /// of earlier ones.
        /// </summary>
        private Dictionary<string, List<RssItem>> nameDictionary = new Dictionary<string, List<RssItem>>();
        /// <summary>
        /// Maps each category radio button's Text to its feed URL; filled in OnLoad.
        /// </summary>
        private Dictionary<string, string> categoryDictionary = new Dictionary<string, string>();
        /// <summary>
        /// Link of the most recently chosen category, which is the feed the worker fetches.
        /// </summary>
        private string currentRssLink;
        /// <summary>
        /// Link the running worker was started for; the completion handler compares it with
        /// currentRssLink to detect a category change made while the worker was busy.
        /// </summary>
        private string loadingRssLink;
        private Uri baseUri = new Uri(@"http://www.justing.com.cn");
        /// <summary>
        /// True while TitleListView shows search results and the cancel button is visible; it
        /// ensures the search box width is changed only once in each direction.
        /// </summary>
        private bool titleFiltered;
        /// <summary>
        /// Set by any edit to the email or password box and never cleared, so once set, every
        /// StartDownload rebuilds the download cookies.
        /// </summary>
        private bool accountTextChanaged;
        /// <summary>
        /// Guards additions to DownloadListView.Items, the collection that was handed to
        /// DownloadManager in the constructor.
        /// </summary>
        private object downloadLock = new object();
        private StreamPlayer player;
        private DownloadManager downloadManager;
        #endregion

        #region control field
        private IContainer components;
        private System.Windows.Forms.GroupBox Description;
        private System.Windows.Forms.ListView ItemsListView;
        private System.Windows.Forms.ColumnHeader TitleItem;
        private System.Windows.Forms.ColumnHeader ItemSize;
        private System.Windows.Forms.TextBox DescriptionText;
        private System.Windows.Forms.GroupBox CategoryGroupBox;
        private System.Windows.Forms.RadioButton RadioBtnAll;
        private System.Windows.Forms.RadioButton RadioBtnHealth;
        private System.Windows.Forms.RadioButton RadioBtnLife;
        private System.Windows.Forms.RadioButton RadioBtnStory;
        private System.Windows.Forms.RadioButton RadioBtnCar;
        private System.Windows.Forms.RadioButton RadioBtnPeople;
        private System.Windows.Forms.RadioButton RadioBtnFashion;
        private System.Windows.Forms.RadioButton RadioBtnMovie;
        private System.Windows.Forms.RadioButton RadioBtnNature;
        private System.Windows.Forms.RadioButton RadioBtnRead;
        private System.Windows.Forms.RadioButton RadioBtnCulture;
        private System.Windows.Forms.RadioButton RadioBtnFinance;
        private System.Windows.Forms.RadioButton radioButton1;
        private System.Windows.Forms.RadioButton RadioBtnHistory;
        private System.Windows.Forms.RadioButton RadioBtnTech;
        private System.Windows.Forms.RadioButton RadioBtnWorld;
        private System.Windows.Forms.RadioButton RadioBtnSports;
        private System.Windows.Forms.RadioButton RadioBtnMilitary;
        private System.Windows.Forms.ListView TitleListView;
        private System.Windows.Forms.ColumnHeader Title;
        private System.Windows.Forms.ColumnHeader Counts;
        private WatermarkTextBox SearchTextbox;
        private System.Windows.Forms.Button CancelSearchBtn;
        private System.Windows.Forms.TextBox DownloadPathTextBox;
        private System.Windows.Forms.Button ChangePathBtn;
        private System.Windows.Forms.Button OpenPathBtn;
        private System.Windows.Forms.RadioButton RadioBtnGrow;
        private System.Windows.Forms.ListView DownloadListView;
        private System.Windows.Forms.ColumnHeader DownloadTitle;
        private System.Windows.Forms.ColumnHeader DownloadStatus;
        private System.Windows.Forms.Button PlayBtn;
        private System.Windows.Forms.Button PauseBtn;
        private System.Windows.Forms.Button StopBtn;
        private System.Windows.Forms.Label PlayingName;
        private System.Windows.Forms.TextBox EmailAddressTextbox;
        private System.Windows.Forms.Label EmailAddressLabel;
        private System.Windows.Forms.TextBox PasswordTextbox;
        private System.Windows.Forms.Label PasswordLabel;
        private System.Windows.Forms.Label NotesText;
        private System.Windows.Forms.Label NotesLabel;
        #endregion

        // http://support.microsoft.com/kb/171840
        #region Pinvoke Statements
        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        /// <summary>
        /// Adds an item to a menu; with MF_BYPOSITION the second argument is the index at which it
        /// is inserted.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool InsertMenu(IntPtr hMenu, Int32 wPosition, Int32 wFlags, Int32 wIDNewItem, string lpNewItem);
        #endregion

        #region Constructor
        /// <summary>
        /// The AppStrings assignments replace the designer's placeholder captions with localized
        /// text.
        /// </summary>
        public MainForm() {
            this.InitializeComponent();
            this.EmailAddressLabel.Text = AppStrings.EmailAddress;
            this.PasswordLabel.Text = AppStrings.Password;
            this.Text = AppStrings.FormTitle;
            this.Counts.Text = AppStrings.CountText;
            this.Title.Text = AppStrings.TitleSummary;
            this.ItemSize.Text = AppStrings.SizeText;
            this.TitleItem.Text = AppStrings.ItemTitle;
            this.DownloadTitle.Text = AppStrings.ItemTitle;
            this.DownloadStatus.Text = AppStrings.DownloadStatus;
            this.OpenPathBtn.Text = AppStrings.OpenFolder;
            this.ChangePathBtn.Text = AppStrings.ChangeDownloadFolder;
            this.CategoryGroupBox.Text = AppStrings.CategoryText;
            this.Description.Text = AppStrings.ItemDescription;
            this.NotesText.Text = AppStrings.NotesText;
            this.NotesLabel.Text = AppStrings.NotesLabel;

            // The default download folder is the directory holding this assembly, and
            // DownloadManager is given the same path below.
            string executingFilePath = System.Reflection.Assembly.GetAssembly(typeof(MainForm)).Location;
            string executingDir = System.IO.Path.GetDirectoryName(executingFilePath);
            this.DownloadPathTextBox.Text = executingDir;

            this.EmailAddressTextbox.TextChanged += this.EmailPasswordTextChanged;
            this.PasswordTextbox.TextChanged += this.EmailPasswordTextChanged;

            // Reading Handle forces the window handle to be created here, before the form is
            // shown. A separator is inserted at index 5 and the about item at index 6, and WndProc
            // catches that item by IDM_ABOUTBOX.
            IntPtr hSysMenu = GetSystemMenu(this.Handle, false);
            InsertMenu(hSysMenu, 5, MF_BYPOSITION | MF_SEPARATOR, 0, string.Empty);
            InsertMenu(hSysMenu, 6, MF_BYPOSITION, IDM_ABOUTBOX, AppStrings.AboutTitle);

            // The manager gets the live ListView item collection, so rows added in
            // AddToDownloadList are the ones it works through. Its finished event chains to the
            // next download.
            this.downloadManager = new DownloadManager(executingDir, this.DownloadListView.Items);
            this.downloadManager.DownloadingFinished += this.DownloadFinishedHandler;
            this.player = new StreamPlayer();
        }
        #endregion

        #region overrides
        protected override void Dispose(bool disposing) {
            if (disposing && this.components != null) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Category links are registered here, so RadioBtnCheckedChanged can only look up a link
        /// after the form has loaded.
        /// </summary>
        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);

            this.TitleListView.SelectedIndexChanged += this.TitleListViewSelectedIndexChanged;
            this.ItemsListView.DoubleClick += this.ItemsListViewDoubleClick;
            this.feedLoader.DoWork += this.FeedLoaderWorker;
            this.feedLoader.RunWorkerCompleted += this.FeedLoaderRunWorkerCompleted;
            this.feedLoader.WorkerSupportsCancellation = true;

            // Each key must exactly equal the Text of a category radio button, or the lookup in
            // RadioBtnCheckedChanged throws KeyNotFoundException. Adding a duplicate key would
            // throw ArgumentException.
            this.categoryDictionary.Add("全部", @"http://www.justing.com.cn/justrss/justrss.xml");
            this.categoryDictionary.Add("健康", @"http://www.justing.com.cn/justrss/justrss_cate_1.xml");
            this.categoryDictionary.Add("生活", @"http://www.justing.com.cn/justrss/justrss_cate_3.xml");
            this.categoryDictionary.Add("汽车", @"http://www.justing.com.cn/justrss/justrss_cate_16.xml");
            this.categoryDictionary.Add("故事", @"http://www.justing.com.cn/justrss/justrss_cate_11.xml");
            this.categoryDictionary.Add("人物", @"http://www.justing.com.cn/justrss/justrss_cate_17.xml");
            this.categoryDictionary.Add("时尚", @"http://www.justing.com.cn/justrss/justrss_cate_2.xml");
            this.categoryDictionary.Add("影视", @"http://www.justing.com.cn/justrss/justrss_cate_13.xml");
            this.categoryDictionary.Add("自然", @"http://www.justing.com.cn/justrss/justrss_cate_12.xml");
            this.categoryDictionary.Add("读书", @"http://www.justing.com.cn/justrss/justrss_cate_15.xml");
            this.categoryDictionary.Add("文化", @"http://www.justing.com.cn/justrss/justrss_cate_9.xml");
            this.categoryDictionary.Add("财经", @"http://www.justing.com.cn/justrss/justrss_cate_7.xml");
            this.categoryDictionary.Add("历史", @"http://www.justing.com.cn/justrss/justrss_cate_4.xml");
            this.categoryDictionary.Add("科技", @"http://www.justing.com.cn/justrss/justrss_cate_18.xml");
            this.categoryDictionary.Add("军事", @"http://www.justing.com.cn/justrss/justrss_cate_5.xml");
            this.categoryDictionary.Add("体育", @"http://www.justing.com.cn/justrss/justrss_cate_10.xml");
            this.categoryDictionary.Add("环球", @"http://www.justing.com.cn/justrss/justrss_cate_6.xml");
            this.categoryDictionary.Add("成长", @"http://www.justing.com.cn/justrss/justrss_cate_14.xml");
        }

        /// <summary>
        /// The player is disposed after the base handler runs, even when a handler has set
        /// e.Cancel.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e) {
            base.OnClosing(e);
            this.player.Dispose();
        }

        /// <summary>
        /// Only the about command is consumed; every other message, including the other system
        /// commands, goes to the base window procedure.
        /// </summary>
        protected override void WndProc(ref Message m) {
            if ((m.Msg == WM_SYSCOMMAND) &&
                ((int)m.WParam == IDM_ABOUTBOX)) {
                new AboutBox().ShowDialog();
            }
            else {
                base.WndProc(ref m);
            }
        }
        #endregion

        #region Windows Form Designer generated code
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.Description = new System.Windows.Forms.GroupBox();
            this.DescriptionText = new System.Windows.Forms.TextBox();
            this.ItemsListView = new System.Windows.Forms.ListView();
            this.TitleItem = new System.Windows.Forms.ColumnHeader();
            this.ItemSize = new System.Windows.Forms.ColumnHeader();
            this.CategoryGroupBox = new System.Windows.Forms.GroupBox();
            this.RadioBtnGrow = new System.Windows.Forms.RadioButton();
            this.RadioBtnWorld = new System.Windows.Forms.RadioButton();
            this.RadioBtnSports = new System.Windows.Forms.RadioButton();
            this.RadioBtnMilitary = new System.Windows.Forms.RadioButton();
            this.RadioBtnTech = new System.Windows.Forms.RadioButton();
            this.RadioBtnHistory = new System.Windows.Forms.RadioButton();
            this.RadioBtnFinance = new System.Windows.Forms.RadioButton();
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.RadioBtnCulture = new System.Windows.Forms.RadioButton();
            this.RadioBtnRead = new System.Windows.Forms.RadioButton();
            this.RadioBtnNature = new System.Windows.Forms.RadioButton();
            this.RadioBtnMovie = new System.Windows.Forms.RadioButton();
            this.RadioBtnFashion = new System.Windows.Forms.RadioButton();
            this.RadioBtnPeople = new System.Windows.Forms.RadioButton();
            this.RadioBtnStory = new System.Windows.Forms.RadioButton();
            this.RadioBtnCar = new System.Windows.Forms.RadioButton();
            this.RadioBtnLife = new System.Windows.Forms.RadioButton();
            this.RadioBtnHealth = new System.Windows.Forms.RadioButton();
            this.RadioBtnAll = new System.Windows.Forms.RadioButton();
            this.TitleListView = new System.Windows.Forms.ListView();
            this.Title = new System.Windows.Forms.ColumnHeader();
            this.Counts = new System.Windows.Forms.ColumnHeader();
            this.CancelSearchBtn = new System.Windows.Forms.Button();
            this.DownloadPathTextBox = new System.Windows.Forms.TextBox();
            this.ChangePathBtn = new System.Windows.Forms.Button();
            this.OpenPathBtn = new System.Windows.Forms.Button();
            this.DownloadListView = new System.Windows.Forms.ListView();
            this.DownloadTitle = new System.Windows.Forms.ColumnHeader();
            this.DownloadStatus = new System.Windows.Forms.ColumnHeader();
            this.PlayBtn = new System.Windows.Forms.Button();
            this.PauseBtn = new System.Windows.Forms.Button();
            this.StopBtn = new System.Windows.Forms.Button();
            this.PlayingName = new System.Windows.Forms.Label();
            this.EmailAddressTextbox = new System.Windows.Forms.TextBox();
            this.EmailAddressLabel = new System.Windows.Forms.Label();
            this.PasswordTextbox = new System.Windows.Forms.TextBox();
            this.PasswordLabel = new System.Windows.Forms.Label();
            this.NotesText = new System.Windows.Forms.Label();
            this.SearchTextbox = new WatermarkTextBox();
            this.NotesLabel = new System.Windows.Forms.Label();
            this.Description.SuspendLayout();
            this.CategoryGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // Description
            // 
            this.Description.Controls.Add(this.DescriptionText);
            this.Description.Location = new System.Drawing.Point(685, 129);
            this.Description.Name = "Description";
            this.Description.Size = new System.Drawing.Size(303, 257);
            this.Description.TabIndex = 2;
            this.Description.TabStop = false;
            this.Description.Text = "Description";
            // 
            // DescriptionText
            // 
            this.DescriptionText.Location = new System.Drawing.Point(6, 28);
            this.DescriptionText.Multiline = true;
            this.DescriptionText.Name = "DescriptionText";
            this.DescriptionText.ReadOnly = true;
            this.DescriptionText.Size = new System.Drawing.Size(291, 223);
            this.DescriptionText.TabIndex = 0;
            this.DescriptionText.TabStop = false;
            // 
            // ItemsListView
            // 
            this.ItemsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.TitleItem,
            this.ItemSize});
            this.ItemsListView.Location = new System.Drawing.Point(355, 128);
            this.ItemsListView.Name = "ItemsListView";
            this.ItemsListView.Size = new System.Drawing.Size(319, 555);
            this.ItemsListView.TabIndex = 5;
            this.ItemsListView.UseCompatibleStateImageBehavior = false;
            this.ItemsListView.View = System.Windows.Forms.View.Details;
            this.ItemsListView.SelectedIndexChanged += new System.EventHandler(this.ItemsListViewSelectedIndexChanged);
            // 
            // TitleItem
            // 
            this.TitleItem.Text = "Title";
            this.TitleItem.Width = 250;
            // 
            // ItemSize
            // 
            this.ItemSize.Text = "Size";
            this.ItemSize.Width = 61;
            // 
            // CategoryGroupBox
            // 
            this.CategoryGroupBox.Controls.Add(this.RadioBtnGrow);
            this.CategoryGroupBox.Controls.Add(this.RadioBtnWorld);
            this.CategoryGroupBox.Controls.Add(this.RadioBtnSports);
            this.CategoryGroupBox.Controls.Add(this.RadioBtnMilitary);
            this.CategoryGroupBox.Controls.Add(this.RadioBtnTech);
            this.CategoryGroupBox.Controls.Add(this.RadioBtnHistory);
            this.CategoryGroupBox.Controls.Add(this.RadioBtnFinance);
            this.CategoryGroupBox.Controls.Add(this.radioButton1);
            this.CategoryGroupBox.Controls.Add(this.RadioBtnCulture);
            this.CategoryGroupBox.Controls.Add(this.RadioBtnRead);
            this.CategoryGroupBox.Controls.Add(this.RadioBtnNature);
            this.CategoryGroupBox.Controls.Add(this.RadioBtnMovie);
            this.CategoryGroupBox.Controls.Add(this.RadioBtnFashion);
            this.CategoryGroupBox.Controls.Add(this.RadioBtnPeople);
            this.CategoryGroupBox.Controls.Add(this.RadioBtnStory);
            this.CategoryGroupBox.Controls.Add(this.RadioBtnCar);
            this.CategoryGroupBox.Controls.Add(this.RadioBtnLife);
            this.CategoryGroupBox.Controls.Add(this.RadioBtnHealth);
            this.CategoryGroupBox.Controls.Add(this.RadioBtnAll);
            this.CategoryGroupBox.Location = new System.Drawing.Point(26, 54);
            this.CategoryGroupBox.Name = "CategoryGroupBox";
            this.CategoryGroupBox.Size = new System.Drawing.Size(961, 39);
            this.CategoryGroupBox.TabIndex = 6;
            this.CategoryGroupBox.TabStop = false;
            this.CategoryGroupBox.Text = "Category";
            // 
            // RadioBtnGrow
            // 
            this.RadioBtnGrow.AutoSize = true;
            this.RadioBtnGrow.Location = new System.Drawing.Point(907, 17);
            this.RadioBtnGrow.Name = "RadioBtnGrow";
            this.RadioBtnGrow.Size = new System.Drawing.Size(47, 16);
            this.RadioBtnGrow.TabIndex = 1;
            this.RadioBtnGrow.TabStop = true;
            this.RadioBtnGrow.Text = "成长";
            this.RadioBtnGrow.UseVisualStyleBackColor = true;
            this.RadioBtnGrow.CheckedChanged += new System.EventHandler(this.RadioBtnCheckedChanged);
            // 
            // RadioBtnWorld
            // 
            this.RadioBtnWorld.AutoSize = true;
            this.RadioBtnWorld.Location = new System.Drawing.Point(854, 17);
            this.RadioBtnWorld.Name = "RadioBtnWorld";
            this.RadioBtnWorld.Size = new System.Drawing.Size(47, 16);
            this.RadioBtnWorld.TabIndex = 1;
            this.RadioBtnWorld.TabStop = true;
            this.RadioBtnWorld.Text = "环球";
            this.RadioBtnWorld.UseVisualStyleBackColor = true;
            this.RadioBtnWorld.CheckedChanged += new System.EventHandler(this.RadioBtnCheckedChanged);
            // 
            // RadioBtnSports
            // 
            this.RadioBtnSports.AutoSize = true;
            this.RadioBtnSports.Location = new System.Drawing.Point(801, 17);
            this.RadioBtnSports.Name = "RadioBtnSports";
            this.RadioBtnSports.Size = new System.Drawing.Size(47, 16);
            this.RadioBtnSports.TabIndex = 1;
            this.RadioBtnSports.TabStop = true;
            this.RadioBtnSports.Text = "体育";
            this.RadioBtnSports.UseVisualStyleBackColor = true;
            this.RadioBtnSports.CheckedChanged += new System.EventHandler(this.RadioBtnCheckedChanged);
            // 
            // RadioBtnMilitary
            // 
            this.RadioBtnMilitary.AutoSize = true;
            this.RadioBtnMilitary.Location = new System.Drawing.Point(748, 17);
            this.RadioBtnMilitary.Name = "RadioBtnMilitary";
            this.RadioBtnMilitary.Size = new System.Drawing.Size(47, 16);
            this.RadioBtnMilitary.TabIndex = 1;
            this.RadioBtnMilitary.TabStop = true;
            this.RadioBtnMilitary.Text = "军事";
            this.RadioBtnMilitary.UseVisualStyleBackColor = true;
            this.RadioBtnMilitary.CheckedChanged += new System.EventHandler(this.RadioBtnCheckedChanged);
            // 
            // RadioBtnTech
            // 
            this.RadioBtnTech.AutoSize = true;
            this.RadioBtnTech.Location = new System.Drawing.Point(695, 17);
            this.RadioBtnTech.Name = "RadioBtnTech";
            this.RadioBtnTech.Size = new System.Drawing.Size(47, 16);
            this.RadioBtnTech.TabIndex = 1;
            this.RadioBtnTech.TabStop = true;
            this.RadioBtnTech.Text = "科技";
            this.RadioBtnTech.UseVisualStyleBackColor = true;
            this.RadioBtnTech.CheckedChanged += new System.EventHandler(this.RadioBtnCheckedChanged);
            // 
            // RadioBtnHistory
            // 
            this.RadioBtnHistory.AutoSize = true;
            this.RadioBtnHistory.Location = new System.Drawing.Point(642, 17);
            this.RadioBtnHistory.Name = "RadioBtnHistory";
            this.RadioBtnHistory.Size = new System.Drawing.Size(47, 16);
            this.RadioBtnHistory.TabIndex = 1;
            this.RadioBtnHistory.TabStop = true;
            this.RadioBtnHistory.Text = "历史";
            this.RadioBtnHistory.UseVisualStyleBackColor = true;
            this.RadioBtnHistory.CheckedChanged += new System.EventHandler(this.RadioBtnCheckedChanged);
            // 
            // RadioBtnFinance
            // 
            this.RadioBtnFinance.AutoSize = true;
            this.RadioBtnFinance.Location = new System.Drawing.Point(589, 17);
            this.RadioBtnFinance.Name = "RadioBtnFinance";
            this.RadioBtnFinance.Size = new System.Drawing.Size(47, 16);
            this.RadioBtnFinance.TabIndex = 1;
            this.RadioBtnFinance.TabStop = true;
            this.RadioBtnFinance.Text = "财经";
            this.RadioBtnFinance.UseVisualStyleBackColor = true;
            this.RadioBtnFinance.CheckedChanged += new System.EventHandler(this.RadioBtnCheckedChanged);
            // 
            // radioButton1
            // 
            this.radioButton1.AutoSize = true;
            this.radioButton1.Location = new System.Drawing.Point(589, 17);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.Size = new System.Drawing.Size(47, 16);
            this.radioButton1.TabIndex = 1;
            this.radioButton1.TabStop = true;
            this.radioButton1.Text = "文化";
            this.radioButton1.UseVisualStyleBackColor = true;
            // 
            // RadioBtnCulture
            // 
            this.RadioBtnCulture.AutoSize = true;
            this.RadioBtnCulture.Location = new System.Drawing.Point(536, 17);
            this.RadioBtnCulture.Name = "RadioBtnCulture";
            this.RadioBtnCulture.Size = new System.Drawing.Size(47, 16);
            this.RadioBtnCulture.TabIndex = 1;
            this.RadioBtnCulture.TabStop = true;
            this.RadioBtnCulture.Text = "文化";
            this.RadioBtnCulture.UseVisualStyleBackColor = true;
            this.RadioBtnCulture.CheckedChanged += new System.EventHandler(this.RadioBtnCheckedChanged);
            // 
            // RadioBtnRead
            // 
            this.RadioBtnRead.AutoSize = true;
            this.RadioBtnRead.Location = new System.Drawing.Point(483, 17);
            this.RadioBtnRead.Name = "RadioBtnRead";
            this.RadioBtnRead.Size = new System.Drawing.Size(47, 16);
            this.RadioBtnRead.TabIndex = 1;
            this.RadioBtnRead.TabStop = true;
            this.RadioBtnRead.Text = "读书";
            this.RadioBtnRead.UseVisualStyleBackColor = true;
            this.RadioBtnRead.CheckedChanged += new System.EventHandler(this.RadioBtnCheckedChanged);
            // 
            // RadioBtnNature
            // 
            this.RadioBtnNature.AutoSize = true;
            this.RadioBtnNature.Location = new System.Drawing.Point(430, 17);
            this.RadioBtnNature.Name = "RadioBtnNature";
            this.RadioBtnNature.Size = new System.Drawing.Size(47, 16);
            this.RadioBtnNature.TabIndex = 1;
            this.RadioBtnNature.TabStop = true;
            this.RadioBtnNature.Text = "自然";
            this.RadioBtnNature.UseVisualStyleBackColor = true;
            this.RadioBtnNature.CheckedChanged += new System.EventHandler(this.RadioBtnCheckedChanged);
            // 
            // RadioBtnMovie
            // 
            this.RadioBtnMovie.AutoSize = true;
            this.RadioBtnMovie.Location = new System.Drawing.Point(377, 17);
            this.RadioBtnMovie.Name = "RadioBtnMovie";
            this.RadioBtnMovie.Size = new System.Drawing.Size(47, 16);
            this.RadioBtnMovie.TabIndex = 1;
            this.RadioBtnMovie.TabStop = true;
            this.RadioBtnMovie.Text = "影视";
            this.RadioBtnMovie.UseVisualStyleBackColor = true;
            this.RadioBtnMovie.CheckedChanged += new System.EventHandler(this.RadioBtnCheckedChanged);
            // 
            // RadioBtnFashion
            // 
            this.RadioBtnFashion.AutoSize = true;
            this.RadioBtnFashion.Location = new System.Drawing.Point(324, 17);
            this.RadioBtnFashion.Name = "RadioBtnFashion";
            this.RadioBtnFashion.Size = new System.Drawing.Size(47, 16);
            this.RadioBtnFashion.TabIndex = 1;
            this.RadioBtnFashion.TabStop = true;
            this.RadioBtnFashion.Text = "时尚";
            this.RadioBtnFashion.UseVisualStyleBackColor = true;
            this.RadioBtnFashion.CheckedChanged += new System.EventHandler(this.RadioBtnCheckedChanged);
            // 
            // RadioBtnPeople
            // 
            this.RadioBtnPeople.AutoSize = true;
            this.RadioBtnPeople.Location = new System.Drawing.Point(271, 17);
            this.RadioBtnPeople.Name = "RadioBtnPeople";
            this.RadioBtnPeople.Size = new System.Drawing.Size(47, 16);
            this.RadioBtnPeople.TabIndex = 1;
            this.RadioBtnPeople.TabStop = true;
            this.RadioBtnPeople.Text = "人物";
            this.RadioBtnPeople.UseVisualStyleBackColor = true;
            this.RadioBtnPeople.CheckedChanged += new System.EventHandler(this.RadioBtnCheckedChanged);
            // 
            // RadioBtnStory
            // 
            this.RadioBtnStory.AutoSize = true;
            this.RadioBtnStory.Location = new System.Drawing.Point(218, 17);
            this.RadioBtnStory.Name = "RadioBtnStory";
            this.RadioBtnStory.Size = new System.Drawing.Size(47, 16);
            this.RadioBtnStory.TabIndex = 1;
            this.RadioBtnStory.TabStop = true;
            this.RadioBtnStory.Text = "故事";
            this.RadioBtnStory.UseVisualStyleBackColor = true;
            this.RadioBtnStory.CheckedChanged += new System.EventHandler(this.RadioBtnCheckedChanged);
            // 
            // RadioBtnCar
            // 
            this.RadioBtnCar.AutoSize = true;
            this.RadioBtnCar.Location = new System.Drawing.Point(165, 17);
            this.RadioBtnCar.Name = "RadioBtnCar";
            this.RadioBtnCar.Size = new System.Drawing.Size(47, 16);
            this.RadioBtnCar.TabIndex = 1;
            this.RadioBtnCar.TabStop = true;
            this.RadioBtnCar.Text = "汽车";
            this.RadioBtnCar.UseVisualStyleBackColor = true;
            this.RadioBtnCar.CheckedChanged += new System.EventHandler(this.RadioBtnCheckedChanged);
            // 
            // RadioBtnLife
            // 
            this.RadioBtnLife.AutoSize = true;
            this.RadioBtnLife.Location = new System.Drawing.Point(112, 17);
            this.RadioBtnLife.Name = "RadioBtnLife";
            this.RadioBtnLife.Size = new System.Drawing.Size(47, 16);
            this.RadioBtnLife.TabIndex = 1;
            this.RadioBtnLife.TabStop = true;
            this.RadioBtnLife.Text = "生活";
            this.RadioBtnLife.UseVisualStyleBackColor = true;
            this.RadioBtnLife.CheckedChanged += new System.EventHandler(this.RadioBtnCheckedChanged);
            // 
            // RadioBtnHealth
            // 
            this.RadioBtnHealth.AutoSize = true;
            this.RadioBtnHealth.Location = new System.Drawing.Point(59, 17);
            this.RadioBtnHealth.Name = "RadioBtnHealth";
            this.RadioBtnHealth.Size = new System.Drawing.Size(47, 16);
            this.RadioBtnHealth.TabIndex = 1;
            this.RadioBtnHealth.TabStop = true;
            this.RadioBtnHealth.Text = "健康";
            this.RadioBtnHealth.UseVisualStyleBackColor = true;
            this.RadioBtnHealth.CheckedChanged += new System.EventHandler(this.RadioBtnCheckedChanged);
            // 
            // RadioBtnAll
            // 
            this.RadioBtnAll.AutoSize = true;
            this.RadioBtnAll.Location = new System.Drawing.Point(6, 17);
            this.RadioBtnAll.Name = "RadioBtnAll";
            this.RadioBtnAll.Size = new System.Drawing.Size(47, 16);
            this.RadioBtnAll.TabIndex = 0;
            this.RadioBtnAll.TabStop = true;
            this.RadioBtnAll.Text = "全部";
            this.RadioBtnAll.UseVisualStyleBackColor = true;
            this.RadioBtnAll.CheckedChanged += new System.EventHandler(this.RadioBtnCheckedChanged);
            // 
            // TitleListView
            // 
            this.TitleListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.Title,
            this.Counts});
            this.TitleListView.Location = new System.Drawing.Point(26, 128);
            this.TitleListView.Name = "TitleListView";
            this.TitleListView.Size = new System.Drawing.Size(318, 555);
            this.TitleListView.TabIndex = 7;
            this.TitleListView.UseCompatibleStateImageBehavior = false;
            this.TitleListView.View = System.Windows.Forms.View.Details;
            // 
            // Title
            // 
            this.Title.Text = "TitleName";
            this.Title.Width = 258;
            // 
            // Counts
            // 
            this.Counts.Text = "Counts";
            this.Counts.Width = 53;
            // 
            // CancelSearchBtn
            // 
            this.CancelSearchBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.CancelSearchBtn.Location = new System.Drawing.Point(323, 100);
            this.CancelSearchBtn.Name = "CancelSearchBtn";
            this.CancelSearchBtn.Size = new System.Drawing.Size(21, 21);
            this.CancelSearchBtn.TabIndex = 0;
            this.CancelSearchBtn.TabStop = false;
            this.CancelSearchBtn.Text = "X";
            this.CancelSearchBtn.UseVisualStyleBackColor = false;
            this.CancelSearchBtn.Visible = false;
            this.CancelSearchBtn.Click += new System.EventHandler(this.CancelSearch_Click);
            // 
            // DownloadPathTextBox
            // 
            this.DownloadPathTextBox.Location = new System.Drawing.Point(685, 392);
            this.DownloadPathTextBox.Multiline = true;
            this.DownloadPathTextBox.Name = "DownloadPathTextBox";
            this.DownloadPathTextBox.ReadOnly = true;
            this.DownloadPathTextBox.Size = new System.Drawing.Size(303, 34);
            this.DownloadPathTextBox.TabIndex = 9;
            // 
            // ChangePathBtn
            // 
            this.ChangePathBtn.Location = new System.Drawing.Point(685, 432);
            this.ChangePathBtn.Name = "ChangePathBtn";
            this.ChangePathBtn.Size = new System.Drawing.Size(150, 26);
            this.ChangePathBtn.TabIndex = 10;
            this.ChangePathBtn.Text = "Change Down Path";
            this.ChangePathBtn.UseVisualStyleBackColor = true;
            this.ChangePathBtn.Click += new System.EventHandler(this.ChangePathBtnClick);
            // 
            // OpenPathBtn
            // 
            this.OpenPathBtn.Location = new System.Drawing.Point(837, 432);
            this.OpenPathBtn.Name = "OpenPathBtn";
            this.OpenPathBtn.Size = new System.Drawing.Size(150, 26);
            this.OpenPathBtn.TabIndex = 10;
            this.OpenPathBtn.Text = "Open Path";
            this.OpenPathBtn.UseVisualStyleBackColor = true;
            this.OpenPathBtn.Click += new System.EventHandler(this.OpenPathBtnClick);
            // 
            // DownloadListView
            // 
            this.DownloadListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.DownloadTitle,
            this.DownloadStatus});
            this.DownloadListView.Location = new System.Drawing.Point(685, 464);
            this.DownloadListView.Name = "DownloadListView";
            this.DownloadListView.Size = new System.Drawing.Size(303, 219);
            this.DownloadListView.TabIndex = 11;
            this.DownloadListView.UseCompatibleStateImageBehavior = false;
            this.DownloadListView.View = System.Windows.Forms.View.Details;
            // 
            // DownloadTitle
            // 
            this.DownloadTitle.Text = "Title";
            this.DownloadTitle.Width = 237;
            // 
            // DownloadStatus
            // 
            this.DownloadStatus.Text = "Status";
            // 
            // PlayBtn
            // 
            this.PlayBtn.Location = new System.Drawing.Point(359, 99);
            this.PlayBtn.Name = "PlayBtn";
            this.PlayBtn.Size = new System.Drawing.Size(75, 23);
            this.PlayBtn.TabIndex = 12;
            this.PlayBtn.Text = ">";
            this.PlayBtn.UseVisualStyleBackColor = true;
            this.PlayBtn.Click += new System.EventHandler(this.PlayBtn_Click);
            // 
            // PauseBtn
            // 
            this.PauseBtn.Location = new System.Drawing.Point(440, 99);
            this.PauseBtn.Name = "PauseBtn";
            this.PauseBtn.Size = new System.Drawing.Size(75, 23);
            this.PauseBtn.TabIndex = 12;
            this.PauseBtn.Text = "||";
            this.PauseBtn.UseVisualStyleBackColor = true;
            this.PauseBtn.Click += new System.EventHandler(this.PauseBtn_Click);
            // 
            // StopBtn
            // 
            this.StopBtn.Location = new System.Drawing.Point(521, 99);
            this.StopBtn.Name = "StopBtn";
            this.StopBtn.Size = new System.Drawing.Size(75, 23);
            this.StopBtn.TabIndex = 12;
            this.StopBtn.Text = "■";
            this.StopBtn.UseVisualStyleBackColor = true;
            this.StopBtn.Click += new System.EventHandler(this.StopBtn_Click);
            // 
            // PlayingName
            // 
            this.PlayingName.AutoSize = true;
            this.PlayingName.Location = new System.Drawing.Point(613, 104);
            this.PlayingName.Name = "PlayingName";
            this.PlayingName.Size = new System.Drawing.Size(0, 12);
            this.PlayingName.TabIndex = 13;
            // 
            // EmailAddressTextbox
            // 
            this.EmailAddressTextbox.Location = new System.Drawing.Point(95, 19);
            this.EmailAddressTextbox.Name = "EmailAddressTextbox";
            this.EmailAddressTextbox.Size = new System.Drawing.Size(120, 21);
            this.EmailAddressTextbox.TabIndex = 0;
            // 
            // EmailAddressLabel
            // 
            this.EmailAddressLabel.Location = new System.Drawing.Point(26, 22);
            this.EmailAddressLabel.Name = "EmailAddressLabel";
            this.EmailAddressLabel.Size = new System.Drawing.Size(63, 12);
            this.EmailAddressLabel.TabIndex = 0;
            this.EmailAddressLabel.Text = "Email";
            // 
            // PasswordTextbox
            // 
            this.PasswordTextbox.Location = new System.Drawing.Point(314, 19);
            this.PasswordTextbox.Name = "PasswordTextbox";
            this.PasswordTextbox.PasswordChar = '*';
            this.PasswordTextbox.Size = new System.Drawing.Size(120, 21);
            this.PasswordTextbox.TabIndex = 1;
            // 
            // PasswordLabel
            // 
            this.PasswordLabel.Location = new System.Drawing.Point(255, 22);
            this.PasswordLabel.Name = "PasswordLabel";
            this.PasswordLabel.Size = new System.Drawing.Size(53, 12);
            this.PasswordLabel.TabIndex = 0;
            this.PasswordLabel.Text = "Password";
            // 
            // NotesText
            // 
            this.NotesText.AutoSize = true;
            this.NotesText.Location = new System.Drawing.Point(507, 22);
            this.NotesText.Name = "NotesText";
            this.NotesText.Size = new System.Drawing.Size(191, 12);
            this.NotesText.TabIndex = 14;
            this.NotesText.Text = "Please input Email and Password";
            // 
            // SearchTextbox
            // 
            this.SearchTextbox.Location = new System.Drawing.Point(26, 100);
            this.SearchTextbox.Name = "SearchTextbox";
            this.SearchTextbox.Size = new System.Drawing.Size(318, 21);
            this.SearchTextbox.TabIndex = 8;
            this.SearchTextbox.WatermarkText = "Input Search Text";
            this.SearchTextbox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SearchTextboxKeyDown);
            // 
            // NotesLabel
            // 
            this.NotesLabel.AutoSize = true;
            this.NotesLabel.Location = new System.Drawing.Point(509, 38);
            this.NotesLabel.Name = "NotesLabel";
            this.NotesLabel.Size = new System.Drawing.Size(455, 12);
            this.NotesLabel.TabIndex = 15;
            this.NotesLabel.Text = "Double Click title for download, select title and press \">\" for online play";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1016, 703);
            this.Controls.Add(this.NotesLabel);
            this.Controls.Add(this.NotesText);
            this.Controls.Add(this.PasswordLabel);
            this.Controls.Add(this.EmailAddressLabel);
            this.Controls.Add(this.PasswordTextbox);
            this.Controls.Add(this.EmailAddressTextbox);
            this.Controls.Add(this.PlayingName);
            this.Controls.Add(this.StopBtn);
            this.Controls.Add(this.PauseBtn);
            this.Controls.Add(this.PlayBtn);
            this.Controls.Add(this.DownloadListView);
            this.Controls.Add(this.OpenPathBtn);
            this.Controls.Add(this.ChangePathBtn);
            this.Controls.Add(this.DownloadPathTextBox);
            this.Controls.Add(this.CancelSearchBtn);
            this.Controls.Add(this.SearchTextbox);
            this.Controls.Add(this.TitleListView);
            this.Controls.Add(this.CategoryGroupBox);
            this.Controls.Add(this.ItemsListView);
            this.Controls.Add(this.Description);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimumSize = new System.Drawing.Size(320, 240);
            this.Name = "MainForm";
            this.Description.ResumeLayout(false);
            this.Description.PerformLayout();
            this.CategoryGroupBox.ResumeLayout(false);
            this.CategoryGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Shows the episodes of the selected series. The description box takes the first non-empty
        /// episode description.
        /// </summary>
        private void TitleListViewSelectedIndexChanged(object sender, EventArgs e) {
            this.DescriptionText.Text = string.Empty;
            this.ItemsListView.Items.Clear();
            if (this.TitleListView.SelectedItems.Count > 0) {
                string name = this.TitleListView.SelectedItems[0].Text;
                var rssItems = this.nameDictionary[name];
                foreach (var item in rssItems) {
                    if (string.IsNullOrEmpty(this.DescriptionText.Text)) {
                        this.DescriptionText.Text = item.Description;
                    }
                    RssListViewItem listItem = new RssListViewItem(item.Title, item);
                    listItem.Checked = true;
                    // Every item in nameDictionary has at least one enclosure, because the
                    // completion handler adds items from inside the enclosure loop. Length is in
                    // bytes, so 5,242,880 becomes "5.00M", and the format adds thousands
                    // separators for large sizes.
                    listItem.SubItems.Add(string.Format("{0:#,0.00}M", item.Enclosures[0].Length / (1024 * 1024.0)));
                    this.ItemsListView.Items.Add(listItem);
                }
            }
        }

        /// <summary>
        /// Double-clicking an episode shows its description and queues it for download; rows that
        /// are not RssListViewItem are ignored.
        /// </summary>
        private void ItemsListViewDoubleClick(object sender, EventArgs e) {
            if (this.ItemsListView.SelectedItems.Count > 0) {
                string itemName = this.ItemsListView.SelectedItems[0].Text;
                if (!string.IsNullOrEmpty(itemName)) {
                    RssListViewItem listItem = this.ItemsListView.SelectedItems[0] as RssListViewItem;
                    if (listItem != null) {
                        this.DescriptionText.Text = listItem.AttachedRssItem.Description;
                        this.AddToDownloadList(listItem);
                    }
                }
            }
        }

        /// <summary>
        /// The player's URL and title label change only while playback is stopped, so selecting
        /// another episode during playback leaves the current stream alone.
        /// </summary>
        private void ItemsListViewSelectedIndexChanged(object sender, EventArgs e) {
            if (this.ItemsListView.SelectedItems.Count > 0) {
                string itemName = this.ItemsListView.SelectedItems[0].Text;
                if (!string.IsNullOrEmpty(itemName)) {
                    RssListViewItem listItem = this.ItemsListView.SelectedItems[0] as RssListViewItem;
                    if (listItem != null) {
                        if (this.player.PlaybackState == NAudio.Wave.PlaybackState.Stopped) {
                            this.PlayingName.Text = listItem.AttachedRssItem.Title;
                            this.player.UrlText = listItem.AttachedRssItem.Enclosures[0].Url.ToString();
                        }
                        this.DescriptionText.Text = listItem.AttachedRssItem.Description;
                    }
                }
            }
        }

        /// <summary>
        /// Runs for the button being checked and for the one being unchecked; only the checked one
        /// acts, and re-checking the current category does nothing.
        /// </summary>
        private void RadioBtnCheckedChanged(object sender, EventArgs e) {
            RadioButton button = sender as RadioButton;
            if (button != null && button.Checked) {
                string link = this.categoryDictionary[button.Text];
                if (this.currentRssLink != link) {
                    this.currentRssLink = link;
                    try {
                        // When the worker is still busy, it is only asked to cancel and is not
                        // restarted here. loadingRssLink then still holds the old link, and
                        // FeedLoaderRunWorkerCompleted sees the mismatch and restarts it for
                        // currentRssLink.
                        if (this.feedLoader.IsBusy) {
                            this.feedLoader.CancelAsync();
                        }
                        this.nameDictionary.Clear();
                        this.rssItemsArray.Clear();
                        this.CleanViewData();
                        if (!this.feedLoader.IsBusy) {
                            this.loadingRssLink = link;
                            this.feedLoader.RunWorkerAsync();
                        }
                        this.DescriptionText.Text = AppStrings.LoadingMessage;
                    } catch (InvalidOperationException) {}
                }
            }
        }

        /// <summary>
        /// Fetches and parses the feed for currentRssLink, not loadingRssLink, so a restarted
        /// worker always loads the latest choice.
        /// </summary>
        private void FeedLoaderWorker(object sender, DoWorkEventArgs e) {
            if (!string.IsNullOrEmpty(this.currentRssLink)) {
                this.feed = RssFeed.Create(new Uri(this.currentRssLink));
            }
        }

        private void FeedLoaderRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            // When the category changed during the load, the result is dropped and the load
            // restarts for the new link before anything is displayed.
            if (this.loadingRssLink != this.currentRssLink) {
                this.loadingRssLink = this.currentRssLink;
                this.feedLoader.RunWorkerAsync();
                return;
            }

            // A failed load clears the loading message and leaves the lists empty.
            if (e.Error != null || this.feed == null) {
                this.DescriptionText.Text = string.Empty;
                return;
            }

            // The inner loop exits after its first pass, so an item with no enclosures is skipped
            // and any other item is filed once under its series key. Inserting at index 0 leaves
            // each series list in reverse feed order.
            foreach (var item in this.feed.Channel.Items) {
                foreach (var enclosure in item.Enclosures) {
                    string key = GetTitleName(item.Title);
                    if (this.nameDictionary.ContainsKey(key)) {
                        this.nameDictionary[key].Insert(0, item);
                        break;
                    }
                    else {
                        var list = new List<RssItem>();
                        list.Add(item);
                        this.nameDictionary.Add(key, list);
                        this.rssItemsArray.Add(key);
                        break;
                    }
                }
            }

            this.DescriptionText.Text = string.Empty;
            foreach (string item in this.rssItemsArray) {
                var itemView = new ListViewItem(item);
                itemView.SubItems.Add(this.nameDictionary[item].Count.ToString());
                this.TitleListView.Items.Add(itemView);
            }
        }

        /// <summary>
        /// The row starts with a not-started status; StartDownload then asks the manager to start
        /// an item.
        /// </summary>
        private void AddToDownloadList(RssListViewItem listItem) {
            var downloadItem = new DownloadViewItem(listItem.AttachedRssItem.Title, listItem.AttachedRssItem);
            downloadItem.SubItems.Add(AppStrings.NotStarted);
            lock (this.downloadLock) {
                this.DownloadListView.Items.Add(downloadItem);
            }

            this.StartDownload();
        }

        /// <summary>
        /// Cookies are rebuilt only after the account boxes have been edited. If a box is empty at
        /// that point, GetCookies shows a message and the manager is given null. StartDownloadItem
        /// is called either way.
        /// </summary>
        private void StartDownload() {
            if (this.accountTextChanaged) {
                this.downloadManager.Cookies = this.GetCookies();
            }

            this.downloadManager.StartDownloadItem();
        }
        
        /// <summary>
        /// The finished event can be raised off the UI thread, so the handler re-posts itself with
        /// BeginInvoke before it reads the text boxes and starts the next item.
        /// </summary>
        private void DownloadFinishedHandler(object sender, EventArgs e) {
            if (this.InvokeRequired) {
                this.BeginInvoke(new EventHandler(this.DownloadFinishedHandler), sender, e);
            }
            else {
                this.StartDownload();
            }
        }

        /// <summary>
        /// Enter with text lists only the series whose key contains the search text, using a
        /// case-sensitive String.Contains. Enter in an empty box restores the full list.
        /// </summary>
        private void SearchTextboxKeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Enter) {
                if (!string.IsNullOrEmpty(this.SearchTextbox.Text)) {
                    this.CleanViewData();
                    foreach (var item in this.rssItemsArray) {
                        string name = (string)item;
                        if (name.Contains(this.SearchTextbox.Text)) {
                            var itemView = new ListViewItem(name);
                            itemView.SubItems.Add(this.nameDictionary[name].Count.ToString());
                            this.TitleListView.Items.Add(itemView);
                        }
                    }

                    if (!this.titleFiltered) {
                        this.titleFiltered = true;
                        this.CancelSearchBtn.Visible = true;
                        // The search box shrinks by the cancel button's width to make room for it;
                        // UnFilteredList adds the same width back.
                        this.SearchTextbox.Width -= this.CancelSearchBtn.Width;
                    }
                }
                else {
                    this.UnFilteredList();
                }
            }
        }

        private void CancelSearch_Click(object sender, EventArgs e) {
            this.UnFilteredList();
        }

        /// <summary>
        /// Does nothing unless a filter is active. Otherwise it clears the search text, rebuilds
        /// the full series list from rssItemsArray and hides the cancel button.
        /// </summary>
        private void UnFilteredList() {
            if (this.titleFiltered && this.SearchTextbox.Text != null) {
                this.SearchTextbox.Text = string.Empty;
                this.CleanViewData();
                foreach (var item in this.rssItemsArray) {
                    var itemView = new ListViewItem((string)item);
                    itemView.SubItems.Add(this.nameDictionary[(string)item].Count.ToString());
                    this.TitleListView.Items.Add(itemView);
                }

                this.titleFiltered = false;
                this.SearchTextbox.Width += this.CancelSearchBtn.Width;
                this.CancelSearchBtn.Visible = false;
            }
        }

        /// <summary>
        /// Clears the description and both the series and episode lists, but leaves the feed data
        /// in nameDictionary and rssItemsArray.
        /// </summary>
        private void CleanViewData() {
            this.DescriptionText.Text = string.Empty;
            this.TitleListView.Items.Clear();
            this.ItemsListView.Items.Clear();
        }

        /// <summary>
        /// The chosen folder goes to both the text box and DownloadManager; cancelling the dialog
        /// leaves both unchanged.
        /// </summary>
        private void ChangePathBtnClick(object sender, EventArgs e) {
            var dialog = new FolderBrowserDialog();
            dialog.SelectedPath = this.DownloadPathTextBox.Text;
            if (dialog.ShowDialog() == DialogResult.OK) {
                this.DownloadPathTextBox.Text = dialog.SelectedPath;
                this.downloadManager.DownloadPath = dialog.SelectedPath;
            }
        }

        /// <summary>
        /// Starting a process with a directory path opens that directory in the Windows shell.
        /// </summary>
        private void OpenPathBtnClick(object sender, EventArgs e) {
            System.Diagnostics.Process.Start(this.DownloadPathTextBox.Text);
        }

        /// <summary>
        /// Playback starts only when both account boxes are filled; otherwise GetCookies shows a
        /// message and nothing plays.
        /// </summary>
        private void PlayBtn_Click(object sender, EventArgs e) {
            var cookies = this.GetCookies();
            if (cookies != null) {
                this.player.Cookies = cookies;
                this.player.DoStreamPlay();
            }
        }

        private void PauseBtn_Click(object sender, EventArgs e) {
            this.player.DoStreamPause();
        }

        private void StopBtn_Click(object sender, EventArgs e) {
            this.player.DoStreamStop();
        }

        /// <summary>
        /// Returns the part of the title before the first match of the pattern, which treats the
        /// full-width colon and bracketed numbering or part markers as separators. For "ABC12：x"
        /// the alternative with digits matches at "12：", so the result is "ABC". A title with no
        /// match is returned whole.
        /// </summary>
        private static string GetTitleName(string title) {
            return System.Text.RegularExpressions.Regex.Split(title, "：|([0-9]+)：|（[0-9]+）|（上）|（中）|（下）|之[一二三四五六七八九十]+：|（[一二三四五六七八九十]+）", System.Text.RegularExpressions.RegexOptions.IgnoreCase)[0];
        }

        /// <summary>
        /// Returns the item at a zero-based index: position is incremented before the comparison,
        /// so index 0 returns the first item. When the sequence has index items or fewer, it throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static RssItem ElementAt(IEnumerable<RssItem> source, int index) {
            int position = 0;
            foreach (var item in source) {
                if (++position > index) {
                    return item;
                }
            }

            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Only sets a flag; the cookies themselves are rebuilt on the next StartDownload.
        /// </summary>
        private void EmailPasswordTextChanged(object sender, EventArgs e) {
            this.accountTextChanaged = true;
        }

        /// <summary>
        /// Makes no request. It packs the email and password into two cookies with path "/" for the
        /// site's domain and returns null, after a message box, when either box is empty.
        /// </summary>
        private CookieContainer GetCookies() {
            if (string.IsNullOrEmpty(this.EmailAddressTextbox.Text) || string.IsNullOrEmpty(this.PasswordTextbox.Text)) {
                MessageBox.Show(AppStrings.InputEmailPassText);
                return null;
            }

            ////Login
            CookieContainer cookies = new CookieContainer();
            Uri uri = new Uri(@"http://www.justing.com.cn");
            cookies.Add(uri, new Cookie("email", this.EmailAddressTextbox.Text, "/", ".justing.com.cn"));
            cookies.Add(uri, new Cookie("pwd", this.PasswordTextbox.Text, "/", ".justing.com.cn"));
            return cookies;
        }
        #endregion
    }
}
