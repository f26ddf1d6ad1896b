/*
 * Declares the tool's main window, its search dialog and a reusable item control, along with the
 * state each one carries. MainForm holds the state for background loading: volatile counters,
 * readonly lock objects, a pending-file queue, a Task with its CancellationTokenSource, and a list
 * of temporary files. SearchForm keeps its search criteria in public fields that a caller can set
 * before showing it and read afterwards, plus counters for scan progress. ItemControl exposes
 * plain string properties grouped under one designer category. The types connect only through
 * MainForm's searchForm, items and selectedItem fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

public static class TreeNodeExtensions
{
}
public class MainForm : Form
{
    /// <summary>
    /// These are flags for SetThreadExecutionState. ORing EsContinuous with EsSystemRequired gives
    /// 2147483649 (0x80000001), a request that stays in force until the next call. Passing
    /// EsContinuous alone clears any earlier request.
    /// </summary>
    public const uint EsContinuous = 2147483648u;
    public const uint EsSystemRequired = 1u;
    /// <summary>
    /// ORed together with the other two flags, this gives 2147483651 and also keeps the display
    /// from turning off.
    /// </summary>
    public const uint EsDisplayRequired = 2u;
    private int currentIndex;
    public string CurrentPath;
    internal static SettingsData AppSettings;
    /// <summary>
    /// This static field hides Form.ActiveForm. Inside MainForm, a bare ActiveForm means this
    /// field, not the Windows Forms property for the focused form.
    /// </summary>
    internal static new MainForm ActiveForm;
    private SearchForm searchForm;
    private List<ItemControl> items;
    private ItemControl selectedItem;
    private string selectedPath;
    private int selectedCount;
    /// <summary>
    /// The lock objects are readonly, so the reference a lock statement takes cannot be replaced
    /// after construction. If it could be replaced, two threads might lock different objects.
    /// </summary>
    private readonly object itemsLock;
    private string sourceFolder;
    private string targetFolder;
    private int loadedCount;
    private bool isLoading;
    /// <summary>
    /// volatile makes each read see the latest write from another thread. It does not make a
    /// read-modify-write such as ++ atomic; that needs Interlocked or a lock.
    /// </summary>
    private volatile int runningTasks;
    private const int MaxParallelTasks = 20;
    private volatile int processedCount;
    private volatile bool cancelRequested;
    private volatile int failedCount;
    private List<string> pendingFiles;
    private TreeNode selectedNode;
    private Font boldFont;
    private bool isExpanding;
    private bool isRefreshing;
    private string lastFolder;
    private readonly string logPath;
    /// <summary>
    /// This lock is static while logPath is per instance. Locking it therefore serializes logging
    /// across every MainForm in the process.
    /// </summary>
    private static readonly object logLock;
    /// <summary>
    /// 10485760 equals 10 × 1024 × 1024, which is 10 MiB.
    /// </summary>
    private const long MaxFileSize = 10485760L;
    private readonly object queueLock;
    private readonly List<string> queue;
    private Task loadTask;
    private CancellationTokenSource loadCancellation;
    private int previewIndex;
    private bool previewBusy;
    private static readonly TimeSpan refreshInterval;
    private static readonly TimeSpan previewTimeout;
    private const int MaxPreviewLines = 80;
    private const int MaxPreviewLength = 2000000;
    private RichTextBox rtfConverter;
    /// <summary>
    /// This is a single Unicode character of length 1. SearchForm's Ellipsis is three ASCII dots of
    /// length 3, so truncation arithmetic differs between the two classes.
    /// </summary>
    private const string Ellipsis = "…";
    private readonly string tempFolder;
    private const string TempFilePrefix = "msg_";
    private readonly List<string> tempFiles;
    private readonly object tempFilesLock;
    /// <summary>
    /// This is a complete but empty HTML document, so whatever loads it gets a well-formed page
    /// with no content.
    /// </summary>
    private const string EmptyHtml = "<html><body></body></html>";
    /// <summary>
    /// The static readonly patterns are shared by every MainForm instance and are built once per
    /// process, not per form.
    /// </summary>
    private static readonly Regex regex1;
    private static readonly Regex regex2;
    private static readonly Regex regex3;
    private static readonly Regex regex4;
    private static readonly Regex regex5;
    private static readonly Regex regex6;
    private static readonly Regex regex7;
    private static readonly Regex regex8;
    private static readonly Regex regex9;
    private static readonly Regex regex10;
    private bool isClosing;
    private bool isInitialized;
    private IContainer components;
    private FileSystemWatcher fileSystemWatcher1;
    private Panel panel1;
    private Panel panel2;
    private TabControl tabControl1;
    private TabPage tabPage1;
    private TabPage tabPage2;
    private TabPage tabPage3;
    private TabPage tabPage4;
    private TreeView treeView1;
    private Panel panel3;
    private Panel panel4;
    private ListPanel listPanel1;
    private FlowLayoutPanel flowLayoutPanel1;
    private Panel panel5;
    private Panel panel6;
    private Panel panel7;
    private TreeView treeView2;
    public Label TitleLabel;
    public Label PathLabel;
    public Label CountLabel;
    public Label SizeLabel;
    private Panel panel8;
    private Panel panel9;
    private Label label1;
    private Panel panel10;
    private Label label2;
    private Panel panel11;
    private Panel panel12;
    private Label label3;
    private Panel panel13;
    private Label label4;
    private Panel panel14;
    private Panel panel15;
    public Label ErrorLabel;
    private Label label5;
    private Label label6;
    public Label ElapsedLabel;
    private Panel panel16;
    private Panel panel17;
    private BackgroundWorker backgroundWorker1;
    public Label ProgressLabel;
    private BackgroundWorker backgroundWorker2;
    private Panel panel18;
    private Panel panel19;
    private TableLayoutPanel tableLayoutPanel1;
    private Label label7;
    private Label label8;
    private Label label9;
    private Panel panel20;
    private Panel panel21;
    public WebBrowser PreviewBrowser;
    private ProgressBar progressBar1;
    private Panel panel22;

    public MainForm()
    {
        this.InitializeComponent();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.components = new Container();
        this.fileSystemWatcher1 = new FileSystemWatcher();
        this.backgroundWorker1 = new BackgroundWorker();
        this.backgroundWorker2 = new BackgroundWorker();
        this.panel1 = new Panel { Dock = DockStyle.Top, Height = 40 };
        this.TitleLabel = new Label { Dock = DockStyle.Top };
        this.PathLabel = new Label { Dock = DockStyle.Top };
        this.panel1.Controls.AddRange(new Control[] { this.PathLabel, this.TitleLabel });
        this.tabControl1 = new TabControl { Dock = DockStyle.Fill };
        this.tabPage1 = new TabPage("Folders");
        this.tabPage2 = new TabPage("Items");
        this.tabPage3 = new TabPage("Details");
        this.tabPage4 = new TabPage("Preview");
        this.tabControl1.TabPages.AddRange(new[] { this.tabPage1, this.tabPage2, this.tabPage3, this.tabPage4 });
        this.panel3 = new Panel { Dock = DockStyle.Fill };
        this.treeView1 = new TreeView { Dock = DockStyle.Fill };
        this.panel3.Controls.Add(this.treeView1);
        this.tabPage1.Controls.Add(this.panel3);
        this.panel4 = new Panel { Dock = DockStyle.Fill };
        this.listPanel1 = new ListPanel { Dock = DockStyle.Fill };
        this.flowLayoutPanel1 = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
        this.listPanel1.Controls.Add(this.flowLayoutPanel1);
        this.panel4.Controls.Add(this.listPanel1);
        this.panel5 = new Panel { Dock = DockStyle.Left, Width = 200 };
        this.treeView2 = new TreeView { Dock = DockStyle.Fill };
        this.panel5.Controls.Add(this.treeView2);
        this.tabPage2.Controls.AddRange(new Control[] { this.panel4, this.panel5 });
        this.panel18 = new Panel { Dock = DockStyle.Fill };
        this.tableLayoutPanel1 = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1 };
        this.label7 = new Label { Dock = DockStyle.Fill };
        this.label8 = new Label { Dock = DockStyle.Fill };
        this.label9 = new Label { Dock = DockStyle.Fill };
        this.tableLayoutPanel1.Controls.AddRange(new Control[] { this.label7, this.label8, this.label9 });
        this.panel18.Controls.Add(this.tableLayoutPanel1);
        this.panel19 = new Panel { Dock = DockStyle.Top, Height = 20 };
        this.tabPage3.Controls.AddRange(new Control[] { this.panel18, this.panel19 });
        this.panel20 = new Panel { Dock = DockStyle.Fill };
        this.PreviewBrowser = new WebBrowser { Dock = DockStyle.Fill };
        this.panel20.Controls.Add(this.PreviewBrowser);
        this.panel21 = new Panel { Dock = DockStyle.Bottom, Height = 16 };
        this.progressBar1 = new ProgressBar { Dock = DockStyle.Fill };
        this.panel21.Controls.Add(this.progressBar1);
        this.tabPage4.Controls.AddRange(new Control[] { this.panel20, this.panel21 });
        this.panel2 = new Panel { Dock = DockStyle.Bottom, Height = 40 };
        this.panel6 = new Panel { Dock = DockStyle.Top, Height = 20 };
        this.panel7 = new Panel { Dock = DockStyle.Top, Height = 20 };
        this.panel2.Controls.AddRange(new Control[] { this.panel7, this.panel6 });
        this.panel8 = new Panel { Dock = DockStyle.Left, Width = 150 };
        this.panel9 = new Panel { Dock = DockStyle.Left, Width = 150 };
        this.panel10 = new Panel { Dock = DockStyle.Left, Width = 150 };
        this.panel11 = new Panel { Dock = DockStyle.Fill };
        this.panel6.Controls.AddRange(new Control[] { this.panel11, this.panel10, this.panel9, this.panel8 });
        this.panel12 = new Panel { Dock = DockStyle.Left, Width = 150 };
        this.panel13 = new Panel { Dock = DockStyle.Left, Width = 150 };
        this.panel14 = new Panel { Dock = DockStyle.Left, Width = 150 };
        this.panel15 = new Panel { Dock = DockStyle.Fill };
        this.panel7.Controls.AddRange(new Control[] { this.panel15, this.panel14, this.panel13, this.panel12 });
        this.label1 = new Label { Dock = DockStyle.Left };
        this.CountLabel = new Label { Dock = DockStyle.Fill };
        this.panel8.Controls.AddRange(new Control[] { this.CountLabel, this.label1 });
        this.label2 = new Label { Dock = DockStyle.Left };
        this.SizeLabel = new Label { Dock = DockStyle.Fill };
        this.panel9.Controls.AddRange(new Control[] { this.SizeLabel, this.label2 });
        this.label3 = new Label { Dock = DockStyle.Fill };
        this.panel10.Controls.Add(this.label3);
        this.label4 = new Label { Dock = DockStyle.Fill };
        this.panel11.Controls.Add(this.label4);
        this.label5 = new Label { Dock = DockStyle.Left };
        this.ErrorLabel = new Label { Dock = DockStyle.Fill };
        this.panel12.Controls.AddRange(new Control[] { this.ErrorLabel, this.label5 });
        this.label6 = new Label { Dock = DockStyle.Left };
        this.ElapsedLabel = new Label { Dock = DockStyle.Fill };
        this.panel13.Controls.AddRange(new Control[] { this.ElapsedLabel, this.label6 });
        this.panel16 = new Panel { Dock = DockStyle.Fill };
        this.ProgressLabel = new Label { Dock = DockStyle.Fill };
        this.panel16.Controls.Add(this.ProgressLabel);
        this.panel17 = new Panel { Dock = DockStyle.Fill };
        this.panel14.Controls.Add(this.panel16);
        this.panel15.Controls.Add(this.panel17);
        this.panel22 = new Panel { Dock = DockStyle.Fill };
        this.panel22.Controls.Add(this.tabControl1);
        this.Controls.AddRange(new Control[] { this.panel22, this.panel1, this.panel2 });
        this.ClientSize = new Size(900, 600);
    }

    /// <summary>
    /// This is the Windows API call that takes the Es* flags above. It returns the previous state,
    /// or zero if the call fails.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "SetThreadExecutionState")]
    public static extern uint SetThreadExecutionState(uint flags);

    public List<string> ItemNames
    {
        get;
        set;
    }

    /// <summary>
    /// Every field is a string, dates included. Dates are kept as text with no parsing, so callers
    /// must do any formatting or comparison themselves.
    /// </summary>
    private sealed class RecordData
    {
        private string title;
        private string author;
        private string subject;
        private string keywords;
        private string creator;
        private string producer;
        private string createdDate;
        private string modifiedDate;
        public string Title { get; set; }
        public string Author { get; set; }
        public string Subject { get; set; }
        public string Keywords { get; set; }
        public string Creator { get; set; }
        public string Producer { get; set; }
        public string CreatedDate { get; set; }
        public string ModifiedDate { get; set; }
    }
}
public class SearchForm : Form
{
    public int PageIndex;
    public string FilterPattern;
    public string[] ExtensionList;
    public string SourceFolder;
    public string TargetFolder;
    public string DisplayName;
    public string SearchText;
    public string SortOrder;
    public string Description;
    public int MinSize;
    public int MaxSize;
    /// <summary>
    /// Because this is static, one value is shared by all SearchForm instances and lasts between
    /// openings of the dialog within the same process.
    /// </summary>
    public static bool ShowHidden;
    private int selectedIndex;
    private bool isSearching;
    private int foundCount;
    private const int DefaultMaxResults = 100;
    private const int DefaultMinSize = 0;
    private const int DefaultDepth = 10;
    /// <summary>
    /// 2147483648 is 2 GiB, one more than int.MaxValue. It is declared long so that it, and any
    /// byte total compared against it, cannot overflow.
    /// </summary>
    private const long MaxTotalSize = 2147483648L;
    private const int BatchSize = 25;
    private const int UpdateInterval = 750;
    private const int ListBatchSize = 100;
    private const int ListUpdateInterval = 1000;
    private const int TreeBatchSize = 25;
    private const int TreeUpdateInterval = 750;
    private const int RefreshDelay = 1000;
    private const int SearchTimeout = 60000;
    /// <summary>
    /// Three characters long, unlike MainForm's single-character ellipsis.
    /// </summary>
    private const string Ellipsis = "...";
    private static readonly Encoding textEncoding;
    private bool isClosing;
    private List<string> foundFiles;
    private bool includeSubfolders;
    private bool matchCase;
    private bool isCancelled;
    private SearchSettings searchSettings;
    private string currentFolder;
    private string lastQuery;
    private List<ScanEntry> entries;
    private int scannedFolders;
    private long scannedFiles;
    private long totalBytes;
    private long matchedBytes;
    private int errorCount;
    private long startTicks;
    private long lastUpdateTicks;
    private int progressValue;
    private IContainer components;
    private RadioButton radioButton1;
    private Panel panel1;
    private TreeView treeView1;
    private Panel panel2;
    private Button button1;
    private TextBox textBox1;
    private Button button2;
    private RadioButton radioButton2;
    private RadioButton radioButton3;
    private RadioButton radioButton4;
    private Panel panel3;
    private Label label1;
    private Label label2;
    private Panel panel4;
    private Panel panel5;
    private ProgressBar progressBar1;
    private BackgroundWorker backgroundWorker1;
    private Panel panel6;
    private Label label3;
    private Label label4;
    private Label label5;
    private RadioButton radioButton5;
    private Label label6;
    private Label label7;
    private Panel panel7;
    private Panel panel8;
    private Panel panel9;

    public SearchForm()
    {
        this.InitializeComponent();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.components = new Container();
        this.backgroundWorker1 = new BackgroundWorker();
        this.panel1 = new Panel { Dock = DockStyle.Top, Height = 24 };
        this.label1 = new Label { Dock = DockStyle.Left };
        this.textBox1 = new TextBox { Dock = DockStyle.Fill };
        this.panel1.Controls.AddRange(new Control[] { this.textBox1, this.label1 });
        this.panel2 = new Panel { Dock = DockStyle.Bottom, Height = 28 };
        this.button1 = new Button { Dock = DockStyle.Right, Text = "OK", DialogResult = DialogResult.OK };
        this.button2 = new Button { Dock = DockStyle.Right, Text = "Cancel", DialogResult = DialogResult.Cancel };
        this.panel2.Controls.AddRange(new Control[] { this.button1, this.button2 });
        this.panel3 = new Panel { Dock = DockStyle.Left, Width = 120 };
        this.radioButton1 = new RadioButton { Dock = DockStyle.Top };
        this.radioButton2 = new RadioButton { Dock = DockStyle.Top };
        this.radioButton3 = new RadioButton { Dock = DockStyle.Top };
        this.radioButton4 = new RadioButton { Dock = DockStyle.Top };
        this.radioButton5 = new RadioButton { Dock = DockStyle.Top };
        this.panel3.Controls.AddRange(new Control[] { this.radioButton5, this.radioButton4, this.radioButton3, this.radioButton2, this.radioButton1 });
        this.panel4 = new Panel { Dock = DockStyle.Fill };
        this.panel8 = new Panel { Dock = DockStyle.Fill };
        this.treeView1 = new TreeView { Dock = DockStyle.Fill };
        this.panel8.Controls.Add(this.treeView1);
        this.panel9 = new Panel { Dock = DockStyle.Top, Height = 20 };
        this.label2 = new Label { Dock = DockStyle.Left };
        this.label3 = new Label { Dock = DockStyle.Left };
        this.panel9.Controls.AddRange(new Control[] { this.label3, this.label2 });
        this.panel4.Controls.AddRange(new Control[] { this.panel8, this.panel9 });
        this.panel5 = new Panel { Dock = DockStyle.Bottom, Height = 20 };
        this.progressBar1 = new ProgressBar { Dock = DockStyle.Fill };
        this.label4 = new Label { Dock = DockStyle.Right };
        this.panel5.Controls.AddRange(new Control[] { this.progressBar1, this.label4 });
        this.panel6 = new Panel { Dock = DockStyle.Bottom, Height = 20 };
        this.label5 = new Label { Dock = DockStyle.Left };
        this.label6 = new Label { Dock = DockStyle.Left };
        this.panel6.Controls.AddRange(new Control[] { this.label6, this.label5 });
        this.panel7 = new Panel { Dock = DockStyle.Bottom, Height = 20 };
        this.label7 = new Label { Dock = DockStyle.Fill };
        this.panel7.Controls.Add(this.label7);
        this.Controls.AddRange(new Control[] { this.panel4, this.panel3, this.panel1, this.panel7, this.panel6, this.panel5, this.panel2 });
        this.AcceptButton = this.button1;
        this.CancelButton = this.button2;
        this.Text = "Search";
        this.Load += new EventHandler(this.SearchForm_Load);
        this.button1.Click += new EventHandler(this.button1_Click);
    }

    private void SearchForm_Load(object sender, EventArgs e)
    {
        this.textBox1.Text = this.SearchText;
    }

    private void button1_Click(object sender, EventArgs e)
    {
        this.SearchText = this.textBox1.Text;
    }

    /// <summary>
    /// The public setter lets a caller replace the whole list as well as change its contents.
    /// </summary>
    public List<string> ResultPaths
    {
        get;
        set;
    }

    private sealed class ScanEntry
    {
        private string name;
        private string path;
        private int size;
        private List<string> tags;
        public string Name { get; set; }
        public string Path { get; set; }
        /// <summary>
        /// Held as int, so a size can reach at most int.MaxValue, 2147483647 bytes.
        /// </summary>
        public int Size { get; set; }
        public List<string> Tags { get; set; }
        /// <summary>
        /// With no setter, DisplayText can only be assigned while a ScanEntry is being constructed.
        /// </summary>
        public string DisplayText { get; }
    }
}
/// <summary>
/// A UserControl whose text is supplied through string properties and whose checked state only the
/// control itself can change.
/// </summary>
public class ItemControl : UserControl
{
    private string heading;
    private string subheading;
    private string author;
    private string source;
    private string keywords;
    private string notes;
    private string color;
    private string group;
    private string status;
    private string label;
    private string footer;
    private bool isChecked;
    private IContainer components;
    /// <summary>
    /// Written fully qualified because the Label property below hides the type name inside
    /// ItemControl. A bare Label here would resolve to the string property.
    /// </summary>
    private System.Windows.Forms.Label label1;
    private Panel panel1;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Label label4;

    public ItemControl()
    {
        this.InitializeComponent();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.components = new Container();
        this.label1 = new System.Windows.Forms.Label { Dock = DockStyle.Top };
        this.panel1 = new Panel { Dock = DockStyle.Fill };
        this.label2 = new System.Windows.Forms.Label { Dock = DockStyle.Top };
        this.label3 = new System.Windows.Forms.Label { Dock = DockStyle.Top };
        this.label4 = new System.Windows.Forms.Label { Dock = DockStyle.Bottom };
        this.panel1.Controls.AddRange(new Control[] { this.label3, this.label2 });
        this.Controls.AddRange(new Control[] { this.panel1, this.label4, this.label1 });
    }

    /// <summary>
    /// The private setter means only code inside ItemControl can change the checked state.
    /// </summary>
    public bool IsChecked { get; private set; }

    /// <summary>
    /// The Category attribute groups this property, and each one below, under "Custom Props" in the
    /// Windows Forms designer's property grid.
    /// </summary>
    [Category("Custom Props")]
    public string Heading
    {
        get { return this.heading; }
        set { this.heading = value; this.label1.Text = value; }
    }

    [Category("Custom Props")]
    public string Subheading
    {
        get { return this.subheading; }
        set { this.subheading = value; this.label2.Text = value; }
    }

    [Category("Custom Props")]
    public string Author
    {
        get { return this.author; }
        set { this.author = value; this.label3.Text = value; }
    }

    [Category("Custom Props")]
    public string Source { get; set; }

    [Category("Custom Props")]
    public string Keywords { get; set; }

    [Category("Custom Props")]
    public string Notes { get; set; }

    /// <summary>
    /// Inside ItemControl, a bare Color means this string property. System.Drawing.Color must be
    /// written fully qualified here.
    /// </summary>
    [Category("Custom Props")]
    public string Color { get; set; }

    [Category("Custom Props")]
    public string Group { get; set; }

    [Category("Custom Props")]
    public string Status { get; set; }

    [Category("Custom Props")]
    public string Label { get; set; }

    [Category("Custom Props")]
    public string Footer
    {
        get { return this.footer; }
        set { this.footer = value; this.label4.Text = value; }
    }

}
