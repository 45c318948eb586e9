// Stand-in for the OSGeo.GDAL part of GDAL's C# bindings (not served here): only the members that
// CylaRix calls, each handing on to Debian's GDAL C library (libgdal.so.32, package libgdal32), so
// GDAL itself opens the WMS source, downloads, caches and resamples the map images.
using System.Runtime.InteropServices;

namespace OSGeo.GDAL;

/// <summary>Pixel data types of GDAL (GDALDataType); only the one the code reads.</summary>
public enum DataType
{
    GDT_Byte = 1
}

/// <summary>Dataset open modes (GDALAccess).</summary>
public enum Access
{
    GA_ReadOnly = 0
}

/// <summary>GDAL's process-wide functions.</summary>
public static class Gdal
{
    internal const string Library = "libgdal.so.32";

    /// <summary>Progress callback (GDALProgressFunc): Complete runs from 0 to 1; returning 0 stops the work.</summary>
    public delegate int GDALProgressFuncDelegate(double Complete, IntPtr Message, IntPtr Data);

    public static void AllRegister() => Native.GDALAllRegister();

    public static void SetConfigOption(string key, string? value) => Native.CPLSetConfigOption(key, value);

    /// <summary>Opens a dataset from a file name or a driver's description (such as a GDAL WMS XML text).</summary>
    public static Dataset Open(string utf8_path, Access eAccess)
    {
        var handle = Native.GDALOpen(utf8_path, eAccess);
        return handle == IntPtr.Zero ? throw LastError() : new Dataset(handle);
    }

    /// <summary>Does the work of gdal_translate (GDALTranslate) on an open dataset, e.g. "-of MEM -projwin ...".</summary>
    public static Dataset Translate(string dest, Dataset srcDS, GDALTranslateOptions options,
        GDALProgressFuncDelegate? callback, string? callback_data)
    {
        if (callback != null) Native.GDALTranslateOptionsSetProgress(options.Handle, callback, IntPtr.Zero);
        var handle = Native.GDALTranslate(dest, srcDS.Handle, options.Handle, out _);
        GC.KeepAlive(callback);
        return handle == IntPtr.Zero ? throw LastError() : new Dataset(handle);
    }

    internal static ApplicationException LastError() =>
        new(Marshal.PtrToStringUTF8(Native.CPLGetLastErrorMsg()) ?? "GDAL error");

    internal static class Native
    {
        [DllImport(Library)] internal static extern void GDALAllRegister();
        [DllImport(Library)] internal static extern void CPLSetConfigOption([MarshalAs(UnmanagedType.LPUTF8Str)] string key, [MarshalAs(UnmanagedType.LPUTF8Str)] string? value);
        [DllImport(Library)] internal static extern IntPtr CPLGetLastErrorMsg();
        [DllImport(Library)] internal static extern IntPtr GDALOpen([MarshalAs(UnmanagedType.LPUTF8Str)] string name, Access access);
        [DllImport(Library)] internal static extern void GDALClose(IntPtr dataset);
        [DllImport(Library)] internal static extern int GDALGetRasterXSize(IntPtr dataset);
        [DllImport(Library)] internal static extern int GDALGetRasterYSize(IntPtr dataset);
        [DllImport(Library)] internal static extern int GDALGetRasterCount(IntPtr dataset);
        [DllImport(Library)] internal static extern int GDALGetGeoTransform(IntPtr dataset, [Out] double[] transform);
        [DllImport(Library)] internal static extern int GDALDatasetRasterIO(IntPtr dataset, int rwFlag, int xOff, int yOff, int xSize, int ySize,
            IntPtr buffer, int bufXSize, int bufYSize, DataType bufType, int bandCount, int[] bandMap, int pixelSpace, int lineSpace, int bandSpace);
        [DllImport(Library)] internal static extern IntPtr GDALTranslateOptionsNew(IntPtr[] argv, IntPtr forBinary);
        [DllImport(Library)] internal static extern void GDALTranslateOptionsFree(IntPtr options);
        [DllImport(Library)] internal static extern void GDALTranslateOptionsSetProgress(IntPtr options, GDALProgressFuncDelegate progress, IntPtr data);
        [DllImport(Library)] internal static extern IntPtr GDALTranslate([MarshalAs(UnmanagedType.LPUTF8Str)] string dest, IntPtr source, IntPtr options, out int usageError);
    }
}

/// <summary>The options of <see cref="Gdal.Translate"/>, given as gdal_translate's command-line words.</summary>
public sealed class GDALTranslateOptions : IDisposable
{
    internal IntPtr Handle { get; private set; }

    public GDALTranslateOptions(string[] options)
    {
        // GDAL takes a NULL-terminated char** and copies it, so the strings are freed at once.
        var argv = options.Select(Marshal.StringToCoTaskMemUTF8).Append(IntPtr.Zero).ToArray();
        try { Handle = Gdal.Native.GDALTranslateOptionsNew(argv, IntPtr.Zero); }
        finally { foreach (var word in argv) Marshal.FreeCoTaskMem(word); }
        if (Handle == IntPtr.Zero) throw Gdal.LastError();
    }

    public void Dispose()
    {
        if (Handle != IntPtr.Zero) Gdal.Native.GDALTranslateOptionsFree(Handle);
        Handle = IntPtr.Zero;
    }
}

/// <summary>An open GDAL dataset (GDALDatasetH); closed by Dispose.</summary>
public sealed class Dataset : IDisposable
{
    internal IntPtr Handle { get; private set; }

    internal Dataset(IntPtr handle) => Handle = handle;

    public int RasterXSize => Gdal.Native.GDALGetRasterXSize(Handle);
    public int RasterYSize => Gdal.Native.GDALGetRasterYSize(Handle);
    public int RasterCount => Gdal.Native.GDALGetRasterCount(Handle);

    /// <summary>Fills argout with the affine transform from pixel/line to the dataset's coordinates.</summary>
    public void GetGeoTransform(double[] argout)
    {
        if (Gdal.Native.GDALGetGeoTransform(Handle, argout) != 0) throw Gdal.LastError();
    }

    /// <summary>Reads a window of the given bands into buffer (GDALDatasetRasterIO, GF_Read) with the given spacings in bytes.</summary>
    public void ReadRaster(int xOff, int yOff, int xSize, int ySize, IntPtr buffer, int buf_xSize, int buf_ySize,
        DataType buf_type, int bandCount, int[] bandMap, int pixelSpace, int lineSpace, int bandSpace)
    {
        if (Gdal.Native.GDALDatasetRasterIO(Handle, 0, xOff, yOff, xSize, ySize, buffer, buf_xSize, buf_ySize,
                buf_type, bandCount, bandMap, pixelSpace, lineSpace, bandSpace) != 0)
            throw Gdal.LastError();
    }

    public void Dispose()
    {
        if (Handle != IntPtr.Zero) Gdal.Native.GDALClose(Handle);
        Handle = IntPtr.Zero;
    }
}
