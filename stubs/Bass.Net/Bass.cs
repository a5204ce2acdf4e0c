// Stand-in for Bass.Net and the BASS audio library, which no registry serves here. It plays no
// sound: it keeps plain state for each handle, and for a URL stream it really downloads the body
// over HTTP and hands each block to the DOWNLOADPROC, which is what BassEngine records. Only the
// members that BassEngine calls are here. On Windows the real Bass.Net.dll replaces it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;

namespace Un4seen.Bass
{
    /// <summary>
    /// Called with each downloaded block, then with a null buffer at the end of the body.
    /// </summary>
    public delegate void DOWNLOADPROC(IntPtr buffer, int length, IntPtr user);

    public enum BASSConfig { BASS_CONFIG_BUFFER, BASS_CONFIG_NET_TIMEOUT, BASS_CONFIG_NET_PLAYLIST }
    public enum BASSFlag { BASS_DEFAULT }
    public enum BASSMode { BASS_POS_BYTES }
    public enum BASSInit { BASS_DEVICE_SPEAKERS }
    public enum BASSAttribute { BASS_ATTRIB_VOL }
    public enum BASSStreamFilePosition { BASS_FILEPOS_BUFFER, BASS_FILEPOS_END }
    public enum BASSError { BASS_OK, BASS_ERROR_HANDLE, BASS_ERROR_FILEOPEN, BASS_ERROR_TIMEOUT }

    public class BASS_INFO
    {
        public int freq;

        public override string ToString()
        {
            return "freq=" + freq;
        }
    }

    public class BASS_CHANNELINFO
    {
        public string filename;
    }

    public class BASS_PLUGINFORM
    {
        public int ctype;
        public string name;
        public string exts;
    }

    public class BASS_PLUGININFO
    {
        public BASS_PLUGINFORM[] formats;
    }

    public static class Bass
    {
        // The state kept for one stream handle.
        private class Channel
        {
            public string url;
            public bool playing;
            public float volume = 1;
            public long length;     // the body's length, -1 when the server sends none
            public long received;   // bytes downloaded so far
            public HttpWebRequest request;
            public Thread thread;
            public volatile bool freed;
        }

        private static readonly object sync = new object();
        private static readonly Dictionary<int, Channel> channels = new Dictionary<int, Channel>();
        private static readonly Dictionary<int, string> plugins = new Dictionary<int, string>();
        private static readonly Dictionary<BASSConfig, int> config = new Dictionary<BASSConfig, int>();
        private static int lastHandle;
        private static int freq;
        private static BASSError error;

        public static BASSError BASS_ErrorGetCode()
        {
            return error;
        }

        public static bool BASS_Init(int device, int freq, BASSInit flags, IntPtr win)
        {
            Bass.freq = freq;
            error = BASSError.BASS_OK;
            return true;
        }

        public static bool BASS_GetInfo(BASS_INFO info)
        {
            info.freq = freq;
            return true;
        }

        public static bool BASS_SetConfig(BASSConfig option, int newvalue)
        {
            lock (sync)
                config[option] = newvalue;
            return true;
        }

        public static int BASS_PluginLoad(string file)
        {
            lock (sync)
            {
                plugins[++lastHandle] = file;
                return lastHandle;
            }
        }

        /// <summary>
        /// The stand-in decodes nothing, so a plugin that it loaded lists no formats.
        /// </summary>
        public static BASS_PLUGININFO BASS_PluginGetInfo(int handle)
        {
            lock (sync)
            {
                if (!plugins.ContainsKey(handle))
                {
                    error = BASSError.BASS_ERROR_HANDLE;
                    return null;
                }
            }
            return new BASS_PLUGININFO { formats = new BASS_PLUGINFORM[0] };
        }

        /// <summary>
        /// Opens the URL; the offset and flags are not used. Returns 0 when it cannot be opened.
        /// </summary>
        public static int BASS_StreamCreateURL(string url, int offset, BASSFlag flags, DOWNLOADPROC proc, IntPtr user)
        {
            Channel channel = new Channel();
            channel.url = url;
            HttpWebResponse response;
            try
            {
                channel.request = (HttpWebRequest)WebRequest.Create(url);
                int timeout;
                lock (sync)
                {
                    if (config.TryGetValue(BASSConfig.BASS_CONFIG_NET_TIMEOUT, out timeout))
                        channel.request.Timeout = timeout;
                }
                response = (HttpWebResponse)channel.request.GetResponse();
            }
            catch (Exception e)
            {
                // Not an http URL, no server, an error status, or no answer in time.
                WebException we = e as WebException;
                error = we != null && we.Status == WebExceptionStatus.Timeout ? BASSError.BASS_ERROR_TIMEOUT : BASSError.BASS_ERROR_FILEOPEN;
                return 0;
            }
            channel.length = response.ContentLength;
            channel.thread = new Thread(() => Download(channel, response, proc, user));
            channel.thread.IsBackground = true;

            int handle;
            lock (sync)
            {
                handle = ++lastHandle;
                channels[handle] = channel;
            }
            channel.thread.Start();
            error = BASSError.BASS_OK;
            return handle;
        }

        // Reads the body block by block on the stream's own thread until it ends or is freed.
        private static void Download(Channel channel, HttpWebResponse response, DOWNLOADPROC proc, IntPtr user)
        {
            byte[] block = new byte[16384];
            GCHandle pinned = GCHandle.Alloc(block, GCHandleType.Pinned);
            try
            {
                Stream body = response.GetResponseStream();
                while (true)
                {
                    int read;
                    try
                    {
                        read = body.Read(block, 0, block.Length);
                    }
                    catch (Exception)
                    {
                        read = 0;   // the connection broke, or BASS_StreamFree aborted it
                    }
                    if (channel.freed)
                        return;
                    if (read <= 0)
                        break;
                    Interlocked.Add(ref channel.received, read);
                    if (proc != null)
                        proc(pinned.AddrOfPinnedObject(), read, user);
                }
                if (proc != null)
                    proc(IntPtr.Zero, 0, user);
            }
            finally
            {
                response.Close();
                pinned.Free();
            }
        }

        private static Channel Find(int handle)
        {
            Channel channel;
            lock (sync)
                channels.TryGetValue(handle, out channel);
            error = channel == null ? BASSError.BASS_ERROR_HANDLE : BASSError.BASS_OK;
            return channel;
        }

        /// <summary>
        /// Ends the download thread; the DOWNLOADPROC is not called again.
        /// </summary>
        public static bool BASS_StreamFree(int handle)
        {
            Channel channel = Find(handle);
            if (channel == null)
                return false;
            lock (sync)
                channels.Remove(handle);
            channel.freed = true;
            channel.request.Abort();
            if (channel.thread != Thread.CurrentThread)
                channel.thread.Join();
            return true;
        }

        public static long BASS_StreamGetFilePosition(int handle, BASSStreamFilePosition mode)
        {
            Channel channel = Find(handle);
            if (channel == null)
                return -1;
            if (mode == BASSStreamFilePosition.BASS_FILEPOS_END && channel.length >= 0)
                return channel.length;
            return Interlocked.Read(ref channel.received);
        }

        public static long BASS_ChannelGetLength(int handle, BASSMode mode)
        {
            Channel channel = Find(handle);
            return channel == null ? -1 : channel.length;
        }

        public static bool BASS_ChannelGetInfo(int handle, BASS_CHANNELINFO info)
        {
            Channel channel = Find(handle);
            if (channel == null)
                return false;
            info.filename = channel.url;
            return true;
        }

        public static bool BASS_ChannelPlay(int handle, bool restart)
        {
            return SetPlaying(handle, true);
        }

        public static bool BASS_ChannelPause(int handle)
        {
            return SetPlaying(handle, false);
        }

        public static bool BASS_ChannelStop(int handle)
        {
            return SetPlaying(handle, false);
        }

        private static bool SetPlaying(int handle, bool playing)
        {
            Channel channel = Find(handle);
            if (channel == null)
                return false;
            channel.playing = playing;
            return true;
        }

        public static bool BASS_ChannelSetAttribute(int handle, BASSAttribute attrib, float value)
        {
            Channel channel = Find(handle);
            if (channel == null)
                return false;
            channel.volume = value;
            return true;
        }

        /// <summary>
        /// Nothing is heard, so the slide reaches its end value at once.
        /// </summary>
        public static bool BASS_ChannelSlideAttribute(int handle, BASSAttribute attrib, float value, int time)
        {
            return BASS_ChannelSetAttribute(handle, attrib, value);
        }
    }
}

namespace Un4seen.Bass.Misc
{
    /// <summary>
    /// BassEngine only declares a field of this type; it broadcasts nothing here.
    /// </summary>
    public class BroadCast
    {
    }
}
