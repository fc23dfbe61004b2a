/*
 * Drives a shown MainForm through its private fields and protected methods by reflection, against
 * a local test site reached over HTTP. The tests cover category choice, search, selection, the
 * login boxes, queued downloads and stream playback. Each test gets a fresh form and a Windows
 * Forms synchronization context, so background completions are posted back to the test thread.
 * Pending messages are pumped with Application.DoEvents while waiting. Downloads land in the
 * program folder, which the constructor first clears of MP3 files, and played audio is read back
 * from WaveOutEvent.OutputPath.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using FeedDownloader.PlayStream;
using FeedDownloader.Resources;
using NAudio.Wave;
using Xunit;

namespace FeedDownloader.Tests {
    // MainForm as the start creates it, against the audio site stand-in that run.sh starts and
    // reaches through http_proxy, as the start command does.
    public class MainFormTests : IDisposable {
        /// <summary>
        /// The folder of MP3 files that the site serves, found four levels up from the test
        /// binaries. Downloads are compared with these byte for byte.
        /// </summary>
        private static readonly string SiteAudio = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/site/data/audio");
        /// <summary>
        /// The folder of the MainForm assembly, which the form shows as its download path and where
        /// downloads are written.
        /// </summary>
        private static readonly string ProgramFolder = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);
        private MainForm form;

        public MainFormTests() {
            // Without this context, BackgroundWorker completions would run on pool threads. With
            // it, they are posted here and run during DoEvents.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            // Clears leftover MP3 files so that the byte comparisons only see this test's
            // downloads.
            foreach (string file in Directory.GetFiles(ProgramFolder, "*.mp3")) {
                File.Delete(file);
            }
            this.form = new MainForm();
            this.form.Show();
        }

        public void Dispose() {
            this.form.Close();
            this.form.Dispose();
        }

        [Fact]
        public void StartShowsAppStringsAndSystemMenuItemOpensAboutBox() {
            Assert.Equal(AppStrings.FormTitle, this.form.Text);
            Assert.Equal(AppStrings.EmailAddress, this.Get<Label>("EmailAddressLabel").Text);
            Assert.Equal(AppStrings.TitleSummary, this.Get<ColumnHeader>("Title").Text);
            Assert.Equal(AppStrings.ChangeDownloadFolder, this.Get<Button>("ChangePathBtn").Text);
            Assert.Equal(ProgramFolder, this.Get<TextBox>("DownloadPathTextBox").Text);

            Form shown = this.DialogShownBy(() => {
                // Feeds the system-menu about command straight into the protected WndProc. The
                // dialog is modal, so DialogShownBy has to close it before this returns.
                var message = Message.Create(this.form.Handle, MainForm.WM_SYSCOMMAND, (IntPtr)MainForm.IDM_ABOUTBOX, IntPtr.Zero);
                typeof(MainForm).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this.form, new object[] { message });
            });
            Assert.IsType<AboutBox>(shown);
            Assert.Equal(AppStrings.AboutTitle, shown.Text);
        }

        [Fact]
        public void CategoryListsSeriesAndSeriesListsEpisodes() {
            this.ChooseCategory("全部");
            // Rows are joined with spaces, so "山海经 2" is the title column followed by a second
            // column that matches the two episodes listed below.
            Assert.Equal(new[] { "山海经 2", "城市笔记 1" }, this.Rows("TitleListView"));

            this.Select("TitleListView", 0);
            Assert.Equal(new[] { "山海经（1） 0.01M", "山海经（2） 0.01M" }, this.Rows("ItemsListView"));
            // Selecting a series already shows the first episode's description.
            Assert.Equal("山海经第一集：精卫填海。", this.Get<TextBox>("DescriptionText").Text);

            this.Select("ItemsListView", 1);
            Assert.Equal("山海经第二集：夸父逐日。", this.Get<TextBox>("DescriptionText").Text);
            Assert.Equal("山海经（2）", this.Get<Label>("PlayingName").Text);

            // A category picked while another still loads (here one the site lacks) is loaded in its place.
            this.ChooseCategory("健康", "故事");
            Assert.Equal(new[] { "山海经 2" }, this.Rows("TitleListView"));
        }

        [Fact]
        public void CategoryThatTheSiteLacksLeavesTheListsEmpty() {
            this.ChooseCategory("全部");
            // The site lacks this category, so both lists and the description are cleared instead
            // of keeping the previous results.
            this.ChooseCategory("健康");
            Assert.Empty(this.Rows("TitleListView"));
            Assert.Empty(this.Rows("ItemsListView"));
            Assert.Equal(string.Empty, this.Get<TextBox>("DescriptionText").Text);
        }

        [Fact]
        public void SearchFiltersSeriesAndCancelOrEmptyEnterBringsAllBack() {
            this.ChooseCategory("全部");
            var search = this.Get<WatermarkTextBox>("SearchTextbox");
            search.Text = "城市";
            // The search runs on Enter through OnKeyDown, not on each text change.
            this.PressEnter(search);
            Assert.Equal(new[] { "城市笔记 1" }, this.Rows("TitleListView"));

            // Cancel restores every series and also empties the box.
            this.Get<Button>("CancelSearchBtn").PerformClick();
            Assert.Equal(new[] { "山海经 2", "城市笔记 1" }, this.Rows("TitleListView"));
            Assert.Equal(string.Empty, search.Text);

            search.Text = "山海";
            this.PressEnter(search);
            Assert.Equal(new[] { "山海经 2" }, this.Rows("TitleListView"));
            // An empty search on Enter brings every series back the same way.
            search.Text = string.Empty;
            this.PressEnter(search);
            Assert.Equal(new[] { "山海经 2", "城市笔记 1" }, this.Rows("TitleListView"));
        }

        [Fact]
        public void DoubleClickedEpisodesDownloadOneAfterAnotherWithTheLogin() {
            this.Login();
            this.ChooseCategory("全部");
            this.Select("TitleListView", 0);
            this.DoubleClickEpisode(0);
            this.DoubleClickEpisode(1);
            // The second episode waits as NotStarted while the first is downloading.
            Assert.Equal(AppStrings.NotStarted, this.Get<ListView>("DownloadListView").Items[1].SubItems[1].Text);

            // Waits for every row to reach a final status, so a failure ends the wait early
            // instead of running into the timeout.
            this.WaitFor(() => this.Rows("DownloadListView").All(row => row.EndsWith(AppStrings.DownloadDone) || row.EndsWith(AppStrings.DownloadFailed)));
            Assert.Equal(new[] { "山海经（1） " + AppStrings.DownloadDone, "山海经（2） " + AppStrings.DownloadDone }, this.Rows("DownloadListView"));
            // Files are named after the episode title plus the extension of the enclosure URL.
            Assert.Equal(File.ReadAllBytes(Path.Combine(SiteAudio, "episode1.mp3")), File.ReadAllBytes(Path.Combine(ProgramFolder, "山海经（1）.mp3")));
            Assert.Equal(File.ReadAllBytes(Path.Combine(SiteAudio, "episode2.mp3")), File.ReadAllBytes(Path.Combine(ProgramFolder, "山海经（2）.mp3")));
        }

        [Fact]
        public void DownloadWithoutTheLoginIsRefusedAndFails() {
            this.ChooseCategory("全部");
            this.Select("TitleListView", 1);
            this.DoubleClickEpisode(0);
            // Without the login filled in, the download completes with an error and the row shows
            // Failed.
            this.WaitFor(() => this.Rows("DownloadListView")[0] == "城市笔记：清晨 " + AppStrings.DownloadFailed);
        }

        [Fact]
        public void PlayPauseResumeStopAndStopAtTheEndOfTheEpisode() {
            var player = this.Get<StreamPlayer>("player");
            this.ChooseCategory("全部");
            this.Select("TitleListView", 0);
            this.Select("ItemsListView", 0);
            // With no login, Play opens a dialog and leaves the player stopped.
            Assert.NotNull(this.DialogShownBy(() => this.Get<Button>("PlayBtn").PerformClick()));
            Assert.Equal(PlaybackState.Stopped, player.PlaybackState);

            this.Login();
            // Deletes the previous output so that the size check only measures this playback.
            File.Delete(WaveOutEvent.OutputPath);
            this.Get<Button>("PlayBtn").PerformClick();
            Assert.Equal(PlaybackState.Playing, player.PlaybackState);
            // Waits until real audio has reached the output file before pausing.
            this.WaitFor(() => File.Exists(WaveOutEvent.OutputPath) && new FileInfo(WaveOutEvent.OutputPath).Length > 50000);
            this.Get<Button>("PauseBtn").PerformClick();
            Assert.Equal(PlaybackState.Paused, player.PlaybackState);
            this.Get<Button>("PlayBtn").PerformClick();
            Assert.Equal(PlaybackState.Playing, player.PlaybackState);
            this.Get<Button>("StopBtn").PerformClick();
            Assert.Equal(PlaybackState.Stopped, player.PlaybackState);

            // Plays to the end this time: the device stops once the buffer drains, and the state
            // falls back to Stopped.
            this.Get<Button>("PlayBtn").PerformClick();
            this.WaitFor(() => player.PlaybackState == PlaybackState.Stopped);
            using (var played = new WaveFileReader(WaveOutEvent.OutputPath)) {
                // At least 1.5 seconds of audio and a first-channel peak above 0.3 show that
                // decoded sound was written, not silence.
                Assert.True(played.TotalTime >= TimeSpan.FromSeconds(1.5));
                float peak = 0;
                float[] frame;
                while ((frame = played.ReadNextSampleFrame()) != null) {
                    peak = Math.Max(peak, Math.Abs(frame[0]));
                }
                Assert.True(peak > 0.3);
            }

            this.Select("ItemsListView", 1);
            Assert.Equal("山海经（2）", this.Get<Label>("PlayingName").Text);
        }

        private T Get<T>(string name) {
            // Reads a private MainForm field by name. A misspelt name gives a null FieldInfo and
            // fails the test.
            return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this.form);
        }

        private string[] Rows(string listViewName) {
            // Pumps pending messages first so that posted updates reach the list before it is
            // read.
            Application.DoEvents();
            // Each row becomes its subitem texts joined by spaces. For example, "山海经（1）" with
            // status DownloadDone gives "山海经（1） " followed by DownloadDone.
            return this.Get<ListView>(listViewName).Items.Cast<ListViewItem>()
                .Select(item => string.Join(" ", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(sub => sub.Text))).ToArray();
        }

        private void WaitFor(Func<bool> condition) {
            var watch = Stopwatch.StartNew();
            while (!condition()) {
                // Fails after 20 seconds; until then it pumps messages every 20 ms so that
                // UI-thread completions can run.
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        private void ChooseCategory(params string[] categories) {
            foreach (string category in categories) {
                // Several categories are checked back to back, and a single wait afterwards covers
                // all the loads they start.
                this.Get<GroupBox>("CategoryGroupBox").Controls.OfType<RadioButton>().First(button => button.Text == category).Checked = true;
            }
            // feedLoader is the form's BackgroundWorker; it being idle means the last chosen
            // category has loaded.
            this.WaitFor(() => !this.Get<System.ComponentModel.BackgroundWorker>("feedLoader").IsBusy);
        }

        private void Select(string listViewName, int index) {
            // Clears the selection first so that only the given row ends up selected.
            this.Get<ListView>(listViewName).SelectedItems.Clear();
            this.Get<ListView>(listViewName).Items[index].Selected = true;
        }

        private void DoubleClickEpisode(int index) {
            this.Select("ItemsListView", index);
            // Calls the protected OnDoubleClick to raise the DoubleClick event without a real
            // mouse.
            typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this.Get<ListView>("ItemsListView"), new object[] { EventArgs.Empty });
        }

        private void PressEnter(TextBox box) {
            // Raises KeyDown with Enter through the protected method in the same way.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new KeyEventArgs(Keys.Enter) });
        }

        private void Login() {
            // Fills the login boxes that the download and playback tests need.
            this.Get<TextBox>("EmailAddressTextbox").Text = "listener@example.com";
            this.Get<TextBox>("PasswordTextbox").Text = "secret";
        }

        // The modal form that the action opens, closed as soon as it shows.
        private Form DialogShownBy(Action action) {
            Form shown = null;
            // A Forms timer ticks on the UI thread, so it keeps running inside the modal loop of
            // the dialog that the action opens and can close it. The action returns only after the
            // dialog closes.
            var timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += (sender, e) => {
                // Any open form other than the main form is taken to be the dialog.
                Form open = Application.OpenForms.Cast<Form>().FirstOrDefault(other => other != this.form);
                if (open != null) {
                    shown = open;
                    open.Close();
                }
            };
            timer.Start();
            action();
            timer.Stop();
            // Returns null when the action showed no dialog.
            return shown;
        }
    }
}
