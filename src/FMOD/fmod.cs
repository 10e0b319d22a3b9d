using System;
using System.Text;
using System.Runtime.InteropServices;

namespace FMOD
{

    /*
        FMOD Callback types
    */
    public delegate RESULT      FILE_OPENCALLBACK                  (string name, int unicode, ref uint filesize, ref IntPtr handle, ref IntPtr userdata);
    /// <summary>
    /// The two open callback types differ only in the name parameter: string in the first,
    /// StringBuilder in this one. The two seek types likewise differ in pos: int versus uint.
    /// </summary>
    public delegate RESULT      FMOD_FILE_OPENCALLBACK             (StringBuilder name, int unicode, ref uint filesize, ref IntPtr handle, ref IntPtr userdata);
    public delegate RESULT      FILE_CLOSECALLBACK                 (IntPtr handle, IntPtr userdata);
    public delegate RESULT      FMOD_FILE_CLOSECALLBACK            (IntPtr handle, IntPtr userdata);
    public delegate RESULT      FILE_READCALLBACK                  (IntPtr handle, IntPtr buffer, uint sizebytes, ref uint bytesread, IntPtr userdata);
    public delegate RESULT      FMOD_FILE_READCALLBACK             (IntPtr handle, IntPtr buffer, uint sizebytes, ref uint bytesread, IntPtr userdata);
    public delegate RESULT      FILE_SEEKCALLBACK                  (IntPtr handle, int pos, IntPtr userdata); 
    public delegate RESULT      FMOD_FILE_SEEKCALLBACK             (IntPtr handle, uint pos, IntPtr userdata); 
    /// <summary>
    /// Delegates passed to native code must stay referenced for as long as the library may call
    /// them. Otherwise the garbage collector can free them.
    /// </summary>
    public delegate RESULT      DSP_CREATECALLBACK                 (ref DSP_STATE dsp_state);
    public delegate RESULT      DSP_RELEASECALLBACK                (ref DSP_STATE dsp_state);
    public delegate RESULT      DSP_RESETCALLBACK                  (ref DSP_STATE dsp_state);
    public delegate RESULT      DSP_READCALLBACK                   (ref DSP_STATE dsp_state, IntPtr inbuffer, IntPtr outbuffer, uint length, int inchannels, int outchannels); 
    public delegate RESULT      DSP_SETPOSITIONCALLBACK            (ref DSP_STATE dsp_state, uint seeklen);
    public delegate RESULT      DSP_SETPARAMCALLBACK               (ref DSP_STATE dsp_state, int index, float val);
    /// <summary>
    /// valuestr is a buffer the caller allocates and the callee fills, so its capacity limits the
    /// text returned.
    /// </summary>
    public delegate RESULT      DSP_GETPARAMCALLBACK               (ref DSP_STATE dsp_state, int index, ref float val, StringBuilder valuestr);
    /// <summary>
    /// A bool argument marshals by default as a 4-byte Win32 BOOL.
    /// </summary>
    public delegate RESULT      DSP_DIALOGCALLBACK                 (ref DSP_STATE dsp_state, IntPtr hwnd, bool show);
    /// <summary>
    /// channelraw is the native channel pointer, not a managed wrapper.
    /// </summary>
    public delegate RESULT      CHANNEL_CALLBACK                   (IntPtr channelraw, CHANNEL_CALLBACKTYPE type, int command, uint commanddata1, uint commanddata2);

    /// <summary>
    /// These numbers must match the native library's constants. Changing any of them misreads
    /// returned states.
    /// </summary>
    public enum OPENSTATE
    {
        READY         = 0,
        LOADING       = 1,
        ERROR         = 2,
        CONNECTING    = 3,
        BUFFERING     = 4,
    }

    public enum MEMORY_TYPE
    {
        NORMAL              = 0,
        XBOX360_PHYSICAL    = 0x00100000,     /* [Xbox 360] */      /* MEM_LARGE_PAGES | MEM_PHYSICAL */
    }

    public enum INITFLAG
    {
        /// <summary>
        /// These are bit flags meant to be combined with |, although the enum lacks [Flags].
        /// </summary>
        NORMAL                     = 0x00000000,
        STREAM_FROM_UPDATE         = 0x00000001,
        _3D_RIGHTHANDED            = 0x00000002,
        DISABLESOFTWARE            = 0x00000004,   /* Tell FMOD NOT to use the software driver.  Used when you only wish to create hardware sounds and have no interest in software mixed sounds.  CreateSound will fail if you don't supply the FMOD_HARDWARE flag to CreateSound for FMOD_3D and FMOD_2D sounds. */ 
        DSOUND_HRTFNONE            = 0x00000200,
        DSOUND_HRTFLIGHT           = 0x00000400,
        DSOUND_HRTFFULL            = 0x00000800,
        PS2_DISABLECORE0REVERB     = 0x00010000,
        PS2_DISABLECORE1REVERB     = 0x00020000,
        XBOX_REMOVEHEADROOM        = 0x00100000,
    }

    public enum CHANNELINDEX
    {
        /// <summary>
        /// Negative values are sentinels that are never real channel indices.
        /// </summary>
        FREE  = -1,  /* For a channel index , FMOD chooses a free voice using the priority system. */
        REUSE = -2,  /* For a channel index, re-use the channel handle that was passed in. */
    }

    public enum CHANNEL_CALLBACKTYPE
    {
        END             = 0,
        VIRTUALVOICE    = 1,
        SYNCPOINT       = 2,
        /// <summary>
        /// MAX counts the real types (3) and is not itself a callback type.
        /// </summary>
        MAX             = 3,
    }


    public struct DSP_PARAMETERDESC
    {
        public float                min;
        public float                max;
        public float                defaultval;
        
	/// <summary>
	/// No StructLayout is given, but C# structs default to sequential layout.
	/// </summary>
	public string               name;
	public string               label;
	public string               description;
    }

    /// <summary>
    /// Field order must mirror the native struct: two pointer-sized fields, 8 or 16 bytes depending
    /// on process bitness.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DSP_STATE
    {
	    public IntPtr               instance;
	    public IntPtr               plugindata;
    }

    public enum DSP_TYPE
    {
	    /// <summary>
	    /// Values are implicit and 0-based, so LOWPASS_SIMPLE is 19. Inserting or reordering
	    /// entries shifts every later value.
	    /// </summary>
	    UNKNOWN             ,
	    MIXER               ,
	    OSCILLATOR          ,
	    LOWPASS             ,
	    ITLOWPASS           ,
	    HIGHPASS            ,
	    ECHO                ,
	    FLANGE              ,
	    DISTORTION          ,
	    NORMALIZE           ,
	    PARAMEQ             ,
	    PITCHSHIFT          ,
	    CHORUS              ,
	    REVERB              , 
	    VSTPLUGIN           ,
	    WINAMPPLUGIN        ,
	    ITECHO              ,
	    COMPRESSOR          ,
	    SFXREVERB           ,
	    LOWPASS_SIMPLE      
    }

    public enum DSP_OSCILLATOR
    {
	    /// <summary>
	    /// The parameter enums give the int index used by the set/get parameter callbacks. For
	    /// example, DSP_ECHO.WETMIX is index 4.
	    /// </summary>
	    TYPE,
	    RATE
    }

    public enum DSP_LOWPASS
    {
	    CUTOFF,
	    RESONANCE
    }

    public enum DSP_ITLOWPASS
    {
	    CUTOFF,
	    RESONANCE
    }

    public enum DSP_HIGHPASS
    {
	    CUTOFF,
	    RESONANCE
    }

    public enum DSP_ECHO
    {
	    DELAY,
	    DECAYRATIO,
	    MAXCHANNELS,
	    DRYMIX,
	    WETMIX
    }

    public enum DSP_ITECHO
    {
	    WETDRYMIX,
	    FEEDBACK,
	    LEFTDELAY,
	    RIGHTDELAY,
	    PANDELAY
    }


    public enum DSP_FLANGE
    {
	    DRYMIX,
	    WETMIX,
	    DEPTH,
	    RATE
    }

    public enum DSP_DISTORTION
    {
	    LEVEL
    }

    public enum DSP_NORMALIZE
    {
	    FADETIME,
	    THRESHHOLD,
	    MAXAMP
    }

    public enum DSP_PARAMEQ
    {
	    CENTER,
	    BANDWIDTH,
	    GAIN
    }

    public enum DSP_PITCHSHIFT
    {
	    PITCH,
	    FFTSIZE,
	    OVERLAP,
	    MAXCHANNELS,
    }

    public enum DSP_CHORUS
    {
	    DRYMIX,
	    WETMIX1,
	    WETMIX2,
	    WETMIX3,
	    DELAY,
	    RATE,
	    DEPTH,
	    FEEDBACK
    }

    public enum DSP_REVERB
    {
	    ROOMSIZE,
	    DAMP,
	    WETMIX,
	    DRYMIX,
	    WIDTH,
	    MODE
    }

    public enum DSP_COMPRESSOR
    {
	    THRESHOLD,
	    ATTACK,
	    RELEASE,
	    GAINMAKEUP
    }

    public enum DSP_SFXREVERB
    {
	    DRYLEVEL,
	    ROOM,
	    ROOMHF,
	    ROOMROLLOFFFACTOR,
	    DECAYTIME,
	    DECAYHFRATIO,
	    REFLECTIONSLEVEL,
	    REFLECTIONSDELAY,
	    REVERBLEVEL,
	    REVERBDELAY,
	    DIFFUSION,
	    DENSITY,
	    HFREFERENCE
    }

    public enum DSP_RESAMPLER
    {
	    NOINTERP,
	    LINEAR,
	    CUBIC,
	    SPLINE,
	    /// <summary>
	    /// MAX is the count of resampler kinds (4), not a usable mode.
	    /// </summary>
	    MAX
    }

    public enum DSP_FFT_WINDOW
    {
	    RECT,
	    TRIANGLE,
	    HAMMING,
	    HANNING,
	    BLACKMAN,
	    BLACKMANHARRIS,

	    /// <summary>
	    /// MAX equals 6, the number of window shapes.
	    /// </summary>
	    MAX
    }

    /*
        'System' API
    */

    public enum CAPS
    {
        /// <summary>
        /// Bit flags like INITFLAG: a device reports any combination of these bits.
        /// </summary>
        NONE                = 0x00000000,   /* No hardware support */
        HARDWARE                    = 0x00000001,
        HARDWARE_EMULATED           = 0x00000002,
        OUTPUT_MULTICHANNEL         = 0x00000004,
        OUTPUT_FORMAT_PCM8          = 0x00000008,   /* The output device can support 8 bit PCM */
        OUTPUT_FORMAT_PCM16         = 0x00000010,   /* The output device can support 16 bit PCM */    
        OUTPUT_FORMAT_PCM24         = 0x00000020,   /* The output device can support 24 bit PCM */    
        OUTPUT_FORMAT_PCM32         = 0x00000040,   /* The output device can support 32 bit PCM */    
        OUTPUT_FORMAT_PCMFLOAT      = 0x00000080,   /* The output device can support floating point PCM */    
        REVERB_EAX2                 = 0x00000100,   /* The output device supports I3DL2 / EAX2 reverb. */    
        REVERB_EAX3                 = 0x00000200,   /* The output device supports I3DL2 / EAX3 reverb. */    
        REVERB_EAX4                 = 0x00000400,   /* The output device supports I3DL2 / EAX4 reverb. */    
        REVERB_I3DL2                = 0x00000800,   /* The output device supports I3DL2 reverb. */    
        REVERB_LIMITED              = 0x00001000,   /* The output device has limited support for I3DL2 reverb. */   
    }

    /// <summary>
    /// Structure defining a CD Table Of Contents.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CDTOC
    {
        /// <summary>
        /// Each array is inlined as exactly 100 ints, so the struct is 4 + 3 × 400 = 1204 bytes.
        /// </summary>
        public int                  numtracks;              /* number of tracks on the CD */
        /// <summary>
        /// Managed arrays for these fields must hold 100 elements to match the fixed native size.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public int[]                min;                    /* start offset minute component of each track. */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public int[]                sec;                    /* start offset second component of each track. */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public int[]                frame;                  /* start offset frame component of each track. */
    };
}
