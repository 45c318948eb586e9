// Stand-in for the OSGeo.OSR part of GDAL's C# bindings (not served here): only the members that
// CylaRix calls, each handing on to Debian's GDAL C library (libgdal.so.32, package libgdal32).
using System.Runtime.InteropServices;
using OSGeo.GDAL;

namespace OSGeo.OSR;

/// <summary>A coordinate reference system (OGRSpatialReferenceH).</summary>
public sealed class SpatialReference : IDisposable
{
    internal IntPtr Handle { get; private set; }

    /// <summary>Made from a WKT text; an empty text gives an empty reference to fill with ImportFromEPSG.</summary>
    public SpatialReference(string wkt) => Handle = Native.OSRNewSpatialReference(wkt);

    ~SpatialReference() => Dispose();

    /// <summary>Sets the reference from its EPSG code. For geographic codes such as 4326, GDAL 3 keeps the
    /// EPSG axis order: latitude first, longitude second.</summary>
    public int ImportFromEPSG(int arg)
    {
        var error = Native.OSRImportFromEPSG(Handle, arg);
        return error == 0 ? 0 : throw Gdal.LastError();
    }

    public void Dispose()
    {
        if (Handle != IntPtr.Zero) Native.OSRDestroySpatialReference(Handle);
        Handle = IntPtr.Zero;
    }

    internal static class Native
    {
        [DllImport(Gdal.Library)] internal static extern IntPtr OSRNewSpatialReference([MarshalAs(UnmanagedType.LPUTF8Str)] string wkt);
        [DllImport(Gdal.Library)] internal static extern void OSRDestroySpatialReference(IntPtr reference);
        [DllImport(Gdal.Library)] internal static extern int OSRImportFromEPSG(IntPtr reference, int code);
        [DllImport(Gdal.Library)] internal static extern IntPtr OCTNewCoordinateTransformation(IntPtr source, IntPtr target);
        [DllImport(Gdal.Library)] internal static extern void OCTDestroyCoordinateTransformation(IntPtr transformation);
        [DllImport(Gdal.Library)] internal static extern int OCTTransform(IntPtr transformation, int count, ref double x, ref double y, ref double z);
    }
}

/// <summary>A transformation between two references (OGRCoordinateTransformationH).</summary>
public sealed class CoordinateTransformation : IDisposable
{
    private IntPtr _handle;

    public CoordinateTransformation(SpatialReference src, SpatialReference dst)
    {
        _handle = SpatialReference.Native.OCTNewCoordinateTransformation(src.Handle, dst.Handle);
        if (_handle == IntPtr.Zero) throw Gdal.LastError();
    }

    ~CoordinateTransformation() => Dispose();

    /// <summary>Transforms the point inout = [x, y, z] in place, in each reference's own axis order.</summary>
    public void TransformPoint(double[] inout)
    {
        if (SpatialReference.Native.OCTTransform(_handle, 1, ref inout[0], ref inout[1], ref inout[2]) == 0)
            throw Gdal.LastError();
    }

    public void Dispose()
    {
        if (_handle != IntPtr.Zero) SpatialReference.Native.OCTDestroyCoordinateTransformation(_handle);
        _handle = IntPtr.Zero;
    }
}
