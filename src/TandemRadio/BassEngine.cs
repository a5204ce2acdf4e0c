using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System.Windows.Threading;
using System.IO;
using Un4seen.Bass;

using System.ComponentModel;


namespace TandemRadio
{
    /// <summary>
    /// Process-wide wrapper around one BASS output device and one network channel. State changes
    /// are published through INotifyPropertyChanged so that bound controls can enable or disable
    /// themselves.
    /// </summary>
    public class BassEngine : INotifyPropertyChanged
    {
        static BassEngine instance;

        /// <summary>
        /// Ticks are queued at ApplicationIdle on the UI dispatcher. The timer runs only between a
        /// successful PlayCurrentStream and the next Stop.
        /// </summary>
        private DispatcherTimer streamTimer = new DispatcherTimer(DispatcherPriority.ApplicationIdle);

        private int streamHandle;
        private bool canPlay;
        private bool canPause;
        private bool isPaused;
        private bool canStop;
        private long channelLength = 0;
        public bool Reccing = false;
        /// <summary>
        /// Target level for the fade-in, on the BASS volume scale where 1 is full volume.
        /// </summary>
        public float Volume = 1;
        public int stream = 0;
        /// <summary>
        /// Buffer fill percentage, written only by streamTimer_Tick.
        /// </summary>
        public float progress = 0;

        private BassEngine()
        {
            Initialize();
        }

        /// <summary>
        /// Created lazily on first access. Initialize uses Application.Current.MainWindow, so the
        /// first access must come after the main window is set.
        /// </summary>
        public static BassEngine Instance
        {
            get
            {
                if (instance == null)
                    instance = new BassEngine();

                return instance;
            }
        }

        /// <summary>
        /// Blocks the caller for about 500 ms so the fade-out can finish before the channel is
        /// halted. The handle stays allocated, and OpenURL frees it.
        /// </summary>
        public void Stop()
        {
            streamTimer.Stop();

            if (ActiveStreamHandle != 0)
            {
                Un4seen.Bass.Bass.BASS_ChannelSlideAttribute(ActiveStreamHandle, BASSAttribute.BASS_ATTRIB_VOL, 0, 500);
                // BASS_ChannelSlideAttribute returns at once, so without this wait the stop would
                // cut the sound before the fade ends.
                System.Threading.Thread.Sleep(500);
                Un4seen.Bass.Bass.BASS_ChannelStop(ActiveStreamHandle);

            }

            IsPaused = true;
            CanStop = false;
            CanPlay = true;
            CanPause = false;
        }

        /// <summary>
        /// Does nothing unless the channel is playing. A second call in a row is ignored.
        /// </summary>
        public void Pause()
        {
            if (!IsPaused && CanPause)
            {
                Un4seen.Bass.Bass.BASS_ChannelPause(ActiveStreamHandle);
                IsPaused = true;

                CanPlay = true;
                CanPause = false;
            }
        }

        /// <summary>
        /// Does nothing unless a stream is open and not already playing.
        /// </summary>
        public void Play()
        {
            // A channel that fails to play keeps the stopped state, so Play stays enabled.
            if (CanPlay && PlayCurrentStream())
            {
                IsPaused = false;

                CanPause = true;
                CanPlay = false;
                CanStop = true;
            }
        }

        /// <summary>
        /// Opens a URL in a new streaming channel.
        /// </summary>
        /// <param name="path"></param>
        /// <returns>True if successfull, otherwise false.</returns>
        public bool OpenURL(string path)
        {
            // Fades out and halts the previous channel before it is freed below.
            Stop();

            if (ActiveStreamHandle != 0)
                Un4seen.Bass.Bass.BASS_StreamFree(ActiveStreamHandle);

            // Kept in a field so the delegate is not garbage-collected while native BASS still
            // calls it for each downloaded block.
            _myDownloadProc = new DOWNLOADPROC(Recording);
            // These are global BASS settings, so they must be set before BASS_StreamCreateURL to
            // affect the new stream.
            Un4seen.Bass.Bass.BASS_SetConfig(BASSConfig.BASS_CONFIG_NET_PLAYLIST, 1); // enable playlist processing
            Un4seen.Bass.Bass.BASS_SetConfig(BASSConfig.BASS_CONFIG_BUFFER, 300); // set the playback buffer length to 300 milliseconds
            Un4seen.Bass.Bass.BASS_SetConfig(BASSConfig.BASS_CONFIG_NET_TIMEOUT, 500); // set the timeout length to 500 milliseconds
            // open URL
            int stream = Un4seen.Bass.Bass.BASS_StreamCreateURL(path, 0, BASSFlag.BASS_DEFAULT, _myDownloadProc, IntPtr.Zero); 

            // A zero handle means the URL could not be opened.
            if (stream != 0)
            {
                ActiveStreamHandle = stream;
                ChannelLength = Un4seen.Bass.Bass.BASS_ChannelGetLength(ActiveStreamHandle, BASSMode.BASS_POS_BYTES);
                
                CanPlay = true;
                // The field copy is what streamTimer_Tick and PlayCurrentStream read. It changes
                // only on success.
                this.stream = stream;
                return true;
            }
            else
            {
                // The old handle was already freed above, so clearing it keeps Play and Stop away
                // from a dead channel.
                ActiveStreamHandle = 0;
                CanPlay = false;
                return false;
            }
        }


        /// <summary>
        /// Requires the main window handle for BASS_Init. If initialisation fails, the main window
        /// is closed.
        /// </summary>
        private void Initialize()
        {
            IsPaused = true;
            Window mainWindow = Application.Current.MainWindow;
            WindowInteropHelper wih = new WindowInteropHelper(mainWindow);
            streamTimer.Tick += streamTimer_Tick;

            if (Un4seen.Bass.Bass.BASS_Init(-1, 44100, BASSInit.BASS_DEVICE_SPEAKERS, wih.Handle))
            {
                int pluginHandle = Un4seen.Bass.Bass.BASS_PluginLoad("bass_aac.dll");
                BASS_INFO info = new BASS_INFO();
                Un4seen.Bass.Bass.BASS_GetInfo(info); // get device info
                Debug.WriteLine(info.ToString());
                var plugin = Un4seen.Bass.Bass.BASS_PluginGetInfo(pluginHandle);
                // A plugin that could not be loaded has handle 0 and no info.
                if (plugin != null)
                {
                    foreach (var format in plugin.formats)
                        Debug.WriteLine("Type={0}, Name={1}, Exts={2}", format.ctype, format.name, format.exts);
                }
            }
            else
            {
                MessageBox.Show(mainWindow, "Bass initialization error!");
                mainWindow.Close();
            }
        }

        /// <summary>
        /// Handles the progress.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void streamTimer_Tick(object sender, EventArgs e)
        {
            // calculate the buffer fill level
            var filelen = Un4seen.Bass.Bass.BASS_StreamGetFilePosition(stream, BASSStreamFilePosition.BASS_FILEPOS_END);
            var filepos = Un4seen.Bass.Bass.BASS_StreamGetFilePosition(stream, BASSStreamFilePosition.BASS_FILEPOS_BUFFER);
            // Example: 30000 bytes buffered with the file end at 120000 gives 25. This is float
            // division, so an end position of 0 yields NaN or Infinity instead of throwing.
            progress = (100f * filepos) / filelen;  // 0 to 100%
        }

        /// <summary>
        /// Plays the currently opened stream with a volume fade-in.
        /// </summary>
        /// <returns>True if the channel started playing, otherwise false.</returns>
        private bool PlayCurrentStream()
        {
            // Starts from silence so the slide below fades in. The sleep blocks the caller for 500
            // ms.
            Un4seen.Bass.Bass.BASS_ChannelSetAttribute(ActiveStreamHandle, BASSAttribute.BASS_ATTRIB_VOL, 0);
            System.Threading.Thread.Sleep(500);

            if (ActiveStreamHandle != 0 && Un4seen.Bass.Bass.BASS_ChannelPlay(ActiveStreamHandle, false))
            {
                Un4seen.Bass.Bass.BASS_ChannelSlideAttribute(stream, BASSAttribute.BASS_ATTRIB_VOL, Volume, 500);

                var channelInfo = new BASS_CHANNELINFO();
                Un4seen.Bass.Bass.BASS_ChannelGetInfo(ActiveStreamHandle, channelInfo);
                // The buffer poll starts only after playback has actually begun.
                streamTimer.Start();
                return true;
            }
            else
            {
                // Failure is logged and returned, so Play leaves the state unchanged.
                Debug.WriteLine("Error={0}", Un4seen.Bass.Bass.BASS_ErrorGetCode());
                return false;
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies bound elements that the value of a property named as the value info parameter has been changed.
        /// </summary>
        /// <param name="info">Exact name of a property in this control's property model.</param>
        private void NotifyPropertyChanged(string info)
        {
            // Raising the event with no subscribers would throw a NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Handles the end of the actual track.
        /// </summary>
        private void TrackEnded()
        {
            // stop the current stream
            Stop();
        }

        /// <summary>
        /// Handle reference of a currently played stream.
        /// </summary>
        public int ActiveStreamHandle
        {
            get { return streamHandle; }
            protected set
            {
                int oldValue = streamHandle;
                streamHandle = value;

                // Notifies only on a real change, so assigning the same value again raises no
                // event. The setters below follow the same rule.
                if (oldValue != streamHandle)
                    NotifyPropertyChanged("ActiveStreamHandle");
            }
        }

        /// <summary>
        /// The play method / command can be executed.
        /// </summary>
        public bool CanPlay
        {
            get { return canPlay; }
            protected set
            {
                bool oldValue = canPlay;
                canPlay = value;

                if (oldValue != canPlay)
                    NotifyPropertyChanged("CanPlay");
            }
        }

        /// <summary>
        /// The pause method / command can be executed.
        /// </summary>
        public bool CanPause
        {
            get { return canPause; }
            protected set
            {
                bool oldValue = canPause;
                canPause = value;

                if (oldValue != canPause)
                    NotifyPropertyChanged("CanPause");
            }
        }

        /// <summary>
        /// The stop method / command can be executed.
        /// </summary>
        public bool CanStop
        {
            get { return canStop; }
            protected set
            {
                bool oldValue = canStop;
                canStop = value;

                if (oldValue != canStop)
                    NotifyPropertyChanged("CanStop");
            }
        }

        /// <summary>
        /// The player is actually paused and ready to play; else if play, stop or pause methods / commands were called.
        /// </summary>
        public bool IsPaused
        {
            get { return isPaused; }
            protected set
            {
                bool oldValue = isPaused;
                isPaused = value;

                if (oldValue != isPaused)
                    NotifyPropertyChanged("IsPaused");
            }
        }

        /// <summary>
        /// The playing stream length in bytes.
        /// </summary>
        public long ChannelLength
        {
            get { return channelLength; }
            protected set
            {
                long oldValue = channelLength;
                channelLength = value;

                if (oldValue != channelLength)
                    NotifyPropertyChanged("ChannelLength");
            }
        }

        // RECORDING
        public string RecordFileName = "output.mp3";

        /// <summary>
        /// Only flips the flag. The file is opened or closed on the next downloaded block in
        /// Recording.
        /// </summary>
        public void Rec(bool StartStop)
        {
            Reccing = StartStop;   
        }

        /// <summary>
        /// Open only while recording is on and data has arrived.
        /// </summary>
        private FileStream _fs = null;  // save the stream of the current record
        public DOWNLOADPROC _myDownloadProc;    // needed for recording streaming data
        private Un4seen.Bass.Misc.BroadCast _broadCast;
        /// <summary>
        /// Reused across callbacks and only ever grown.
        /// </summary>
        private byte[] _data;   // temp data

        /// <summary>
        /// The record stream save method.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="length"></param>
        /// <param name="user"></param> 
        public void Recording(IntPtr buffer, int length, IntPtr user)
        {
            // Runs on the BASS download callback for every received block, whether recording is on
            // or not.
            if (Reccing)
            {
                if (_fs == null)
                {
                    // A relative name resolves against the current working directory. An existing
                    // file is truncated, so no old bytes stay after the new recording.
                    _fs = System.IO.File.Create(RecordFileName); // open the recordfile
                }

                // BASS passes a null buffer when the download has finished, which ends the file.
                if (buffer == IntPtr.Zero)
                {
                    // Close the stream
                    _fs.Flush();
                    _fs.Close();
                    _fs = null;
                }
                else
                {
                    // save the stream
                    if (_data == null || _data.Length < length)
                        _data = new byte[length];

                    System.Runtime.InteropServices.Marshal.Copy(buffer, _data, 0, length);

                    _fs.Write(_data, 0, length);
                }
            }

            // Turning recording off takes effect on the next block, when the open file is closed.
            if (!Reccing && _fs != null)
            {
                _fs.Close();
                _fs = null;
            }
        }
    }
}
