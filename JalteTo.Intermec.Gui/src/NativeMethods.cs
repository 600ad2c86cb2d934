/*
 * Declares P/Invoke entry points into the Evas rendering library, libc and the device's UI and
 * system libraries, plus the delegate and struct types those calls exchange. None of these members
 * holds state. Canvas calls evas_object_rectangle_add and evas_object_text_add here with the Evas
 * handle taken from its surface. The Evas and libidlprinter entries name their libraries by
 * absolute path, so those files must exist at those paths for the calls to load.
 */
using System;
using System.Runtime.InteropServices;
using JalteTo.Intermec.Gui.Surface;

namespace JalteTo.Intermec.Gui {
    public class NativeMethods {

        #region LibraryRegion

        private const string EvasLib = "/system/usr/lib/libevas.so";

        #endregion

        #region Evas

        /// <summary>
        /// In the usual Evas setup, the id returned for an engine name goes to
        /// evas_output_method_set, followed by the output size, the viewport and the engine info
        /// from evas_engine_info_get.
        /// </summary>
        [DllImport( EvasLib )]
        public static extern int evas_render_method_lookup( [MarshalAs( UnmanagedType.LPStr )] string name );

        [DllImport( EvasLib )]
        public static extern void evas_init();

        [DllImport( EvasLib )]
        public static extern IntPtr evas_new();

        [DllImport( EvasLib )]
        public static extern void evas_free( IntPtr evas );

        [DllImport( EvasLib )]
        public static extern void evas_output_method_set(IntPtr evas, int renderMethod);

        [DllImport( EvasLib )]
        public static extern void evas_output_size_set(IntPtr evas, int w, int h);

        [DllImport( EvasLib )]
        public static extern void evas_output_viewport_set(IntPtr evas, int x, int y, int w, int h);

        /// <summary>
        /// The pointer returned here is what evas_engine_info_set takes back once its engine fields
        /// are filled; EvasEngineBufferInfo is a managed shape for such a block.
        /// </summary>
        [DllImport( EvasLib )]
        public static extern IntPtr evas_engine_info_get( IntPtr evas );

        [DllImport( EvasLib )]
        public static extern void evas_engine_info_set(IntPtr evas, IntPtr info);

        /// <summary>
        /// Marks a region for redraw; evas_render_updates then redraws damaged areas and returns a
        /// list of updated rectangles, which goes to evas_render_updates_free whatever that
        /// parameter is named.
        /// </summary>
        [DllImport( EvasLib )]
        public static extern void evas_damage_rectangle_add(IntPtr evase, int x, int y, int width, int height);

        [DllImport( EvasLib )]
        public static extern IntPtr evas_render_updates( IntPtr evas );

        [DllImport( EvasLib )]
        public static extern void evas_render_updates_free( IntPtr evas );

        [DllImport( EvasLib )]
        public static extern void evas_object_move( IntPtr objectHandle, int x, int y );

        [DllImport( EvasLib )]
        public static extern void evas_object_resize( IntPtr objectHandle, int width, int height );

        [DllImport( EvasLib )]
        public static extern void evas_object_color_set( IntPtr objectHandle, int r, int g, int b, int a );

        [DllImport( EvasLib )]
        public static extern void evas_object_layer_set(IntPtr objectHandle, int layer);

        [DllImport( EvasLib )]
        public static extern int evas_object_layer_get(IntPtr objectHandle);

        [DllImport( EvasLib )]
        public static extern void evas_object_color_get( IntPtr objectHandle, out int r, out int g, out int b, out int a );

        [DllImport( EvasLib )]
        public static extern void evas_object_show( IntPtr objectHandle );

        [DllImport( EvasLib )]
        public static extern void evas_object_hide( IntPtr objectHandle );

        /// <summary>
        /// After evas_object_del the handle must not reach any other call here, since Evas has
        /// freed the object.
        /// </summary>
        [DllImport( EvasLib )]
        public static extern void evas_object_del( IntPtr objectHandle );

        /// <summary>
        /// The native boolean is one byte wide, so only that byte is read.
        /// </summary>
        [DllImport( EvasLib )]
        [return: MarshalAs( UnmanagedType.I1 )]
        public static extern bool evas_object_visible_get( IntPtr objectHandle );

        [DllImport( EvasLib )]
        public static extern IntPtr evas_object_rectangle_add( IntPtr evas );

        [DllImport( EvasLib )]
        public static extern IntPtr evas_object_text_add( IntPtr evas );

        /// <summary>
        /// The text is taken as a raw pointer, so the caller marshals the string itself and must
        /// keep that memory valid for the call.
        /// </summary>
        [DllImport( EvasLib )]
        public static extern void evas_object_text_text_set(IntPtr obj, IntPtr text);

        [DllImport( EvasLib )]
        public static extern void evas_object_text_font_set(IntPtr obj, [MarshalAs( UnmanagedType.LPStr )] string fontName, int size);

        /// <summary>
        /// The returned string stays owned by Evas, so it comes back as a raw pointer for
        /// Marshal.PtrToStringAnsi and is never freed here.
        /// </summary>
        [DllImport( EvasLib )]
        public static extern IntPtr evas_object_text_font_source_get( IntPtr obj );

        /// <summary>
        /// The handle this returns is what evas_imaging_font_string_size_query takes, measuring
        /// text without a canvas object.
        /// </summary>
        [DllImport( EvasLib )]
        public static extern IntPtr evas_imaging_font_load( [MarshalAs( UnmanagedType.LPStr )] string file, [MarshalAs( UnmanagedType.LPStr )] string key, int size );

        [DllImport( EvasLib )]
        public static extern void evas_imaging_font_string_size_query( IntPtr handle, [MarshalAs( UnmanagedType.LPStr )] string text, out int width, out int height );
        #endregion

        #region Linux

        /// <summary>
        /// Meant for use with a flags value such as RTLD_NOW below, which resolves all symbols when
        /// the library is loaded.
        /// </summary>
        [DllImport( "/lib/libdl-2.10.1.so" )]
        public static extern IntPtr dlopen( string filename, int flags );

        [DllImport( "/lib/libc-2.10.1.so" )]
        public static extern int open( string fileName, int flags );

        [DllImport( "/lib/libc-2.10.1.so" )]
        public static extern void close( int fd );

        /// <summary>
        /// On failure mmap returns MAP_FAILED, an IntPtr of -1 rather than IntPtr.Zero, so callers
        /// must compare against that value.
        /// </summary>
        [DllImport( "/lib/libc-2.10.1.so" )]
        public static extern IntPtr mmap( IntPtr address, int size, int page, int flags, int fd, int offset );
       
		#endregion
        
        #region libidlprinter

        /// <summary>
        /// These libidlprinter calls return a native Int32 status, which this class passes through
        /// without checking.
        /// </summary>
        [DllImport("/system/usr/lib/libidlprinter.so")]
        public static extern Int32 idlInit();
    
        [DllImport("/system/usr/lib/libidlprinter.so")]
        public static extern Int32 idlInitCommunication();
    
        [DllImport("/system/usr/lib/libidlprinter.so")]
        public static extern Int32 idlInitUI(); 
    
        [DllImport("/system/usr/lib/libidlprinter.so")]
        public static extern Int32 idlCleanupUI(Int32 restartNormalUI);

        [DllImport("/system/usr/lib/libidlprinter.so")]
        public static extern Int32 idlProcessExit();

        [DllImport("/system/usr/lib/libidlprinter.so")]
        public static extern Int32 idlCleanup();

        [DllImport("/system/usr/lib/libidlprinter.so")]
        public static extern Int32 idlGetShmHandle();

        [DllImport("/system/usr/lib/libsyshealthmgr.so")]
        public static extern Int32 shmSetEvent(Int32 handle, Int32 eventCode, Int32 value); 

        [DllImport("/system/usr/lib/libidlprinter.so")]
        public static extern Int32 idlInitUIKeypad();
    
        [DllImport("/system/usr/lib/libidlprinter.so")]
        public static extern Int32 idlCleanupUIKeypad();
    
        /// <summary>
        /// The timer and button delegates reach native code as function pointers, so their
        /// signatures must match the native callback types, and the caller must keep a reference to
        /// each delegate until it is unregistered, because the runtime may collect a delegate that
        /// only native code still points to.
        /// </summary>
        [DllImport("/system/usr/lib/libidlprinter.so")]
        public static extern Int32 idlUIRegisterCallbackTimer( Int32 msInterval, TimerCallback callbackFuncP );
    
        [DllImport("/system/usr/lib/libidlprinter.so")]
        public static extern Int32 idlUIUnregisterCallbackTimer( Int32 timerId );
    
        [DllImport("/system/usr/lib/libidlprinter.so")]
        public static extern Int32 idlUIRegisterCallbackButton( ButtonCallback callbackP);
    
        [DllImport("/system/usr/lib/libidlprinter.so")]
        public static extern Int32 idlUIUnregisterCallbackButton(); 
    
        [DllImport("/system/usr/lib/libidlprinter.so")]
        public static extern Int32 idlUIMainLoop();

        [DllImport("/system/usr/lib/libidlprinter.so")]
        public static extern Int32 idlUIStopMainLoop();
        
        #endregion

        public delegate int TimerCallback( IntPtr data );

        public delegate void ButtonCallback( int keycode );

        #region Structs

        /// <summary>
        /// Sequential layout keeps the declared field order when marshaling to the native
        /// engine-info block, so fields must not be reordered, added or removed unless the native
        /// structure changes too; the IntPtr fields change size between 32- and 64-bit processes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct EvasEngineBufferInfo {
            public int Magic;
            public int DepthType;
            public IntPtr DestBuffer;
            public int DestBufferRowBytes;
            public int AlphaThreshold;
            public int ColorKeyR;
            public int ColorKeyG;
            public int ColorKeyB;
            public IntPtr NewUpdateRegion;
            public IntPtr FreeUpdateRegion;
        }
        #endregion

        public const int RTLD_NOW = 0x0002;
    }
}
