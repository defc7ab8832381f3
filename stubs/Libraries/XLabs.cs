// Stand-in for XLabs (IoC container, ImageButton, DynamicListView, sound service and media picker) as the app calls it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace XLabs.Ioc
{
    public interface IResolver
    {
        T Resolve<T>();
        object Resolve(Type type);
    }

    public static class Resolver
    {
        private static IResolver _resolver;

        public static bool IsSet
        {
            get { return _resolver != null; }
        }

        public static void SetResolver(IResolver resolver)
        {
            _resolver = resolver;
        }

        public static T Resolve<T>()
        {
            return _resolver.Resolve<T>();
        }
    }

    /// <summary>
    /// Maps interfaces to a given instance, to a new implementation per resolve (Register) or to one
    /// implementation made on first resolve (RegisterSingle). Unregistered types resolve to null.
    /// </summary>
    public class SimpleContainer : IResolver
    {
        private readonly Dictionary<Type, Func<object>> _registrations = new Dictionary<Type, Func<object>>();

        public SimpleContainer Register<TInterface>(TInterface instance)
        {
            Set(typeof(TInterface), () => instance);
            return this;
        }

        public SimpleContainer Register<TInterface, TImplementation>() where TImplementation : TInterface
        {
            Set(typeof(TInterface), () => Create(typeof(TImplementation)));
            return this;
        }

        public SimpleContainer RegisterSingle<TInterface, TImplementation>() where TImplementation : TInterface
        {
            var single = new Lazy<object>(() => Create(typeof(TImplementation)), LazyThreadSafetyMode.ExecutionAndPublication);
            Set(typeof(TInterface), () => single.Value);
            return this;
        }

        public IResolver GetResolver()
        {
            return this;
        }

        public T Resolve<T>()
        {
            return (T)Resolve(typeof(T));
        }

        public object Resolve(Type type)
        {
            Func<object> create;
            lock (_registrations)
            {
                if (!_registrations.TryGetValue(type, out create))
                    return null;
            }
            return create();
        }

        private void Set(Type type, Func<object> create)
        {
            lock (_registrations)
            {
                _registrations[type] = create;
            }
        }

        // The parameterless constructor is used when there is one (the app's services resolve their
        // own dependencies there); otherwise the widest constructor gets its arguments from here.
        private object Create(Type type)
        {
            var constructors = type.GetConstructors();
            var plain = constructors.FirstOrDefault(c => c.GetParameters().Length == 0);
            if (plain != null)
                return plain.Invoke(null);
            var widest = constructors.OrderByDescending(c => c.GetParameters().Length).First();
            return widest.Invoke(widest.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }
    }
}

namespace XLabs.Enums
{
    public enum ImageOrientation
    {
        ImageToLeft,
        ImageOnTop
    }
}

namespace XLabs.Forms.Controls
{
    using XLabs.Enums;

    /// <summary>
    /// A Forms button with an image placed beside or above its text.
    /// </summary>
    public class ImageButton : Button
    {
        public static readonly BindableProperty OrientationProperty =
            BindableProperty.Create(nameof(Orientation), typeof(ImageOrientation), typeof(ImageButton), ImageOrientation.ImageToLeft);

        public static readonly BindableProperty ImageTintColorProperty =
            BindableProperty.Create(nameof(ImageTintColor), typeof(Color), typeof(ImageButton), Color.Transparent);

        public ImageOrientation Orientation
        {
            get { return (ImageOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public Color ImageTintColor
        {
            get { return (Color)GetValue(ImageTintColorProperty); }
            set { SetValue(ImageTintColorProperty, value); }
        }
    }

    public class DynamicListView<T> : ContentView
    {
    }
}

namespace XLabs.Platform.Device
{
    // The app imports this namespace without using anything from it.
    internal static class NamespaceMarker
    {
    }
}

namespace XLabs.Platform.Services.Media
{
    public enum CameraDevice
    {
        Rear,
        Front
    }

    public class CameraMediaStorageOptions
    {
        public CameraDevice DefaultCamera { get; set; }
        public int? MaxPixelDimension { get; set; }
        public int? PercentQuality { get; set; }
        public bool SaveMediaOnCapture { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path, Stream source)
        {
            Path = path;
            Source = source;
        }

        public string Path { get; private set; }
        public Stream Source { get; private set; }
    }

    public interface IMediaPicker
    {
        bool IsCameraAvailable { get; }
        bool IsPhotosSupported { get; }
        Task<MediaFile> TakePhotoAsync(CameraMediaStorageOptions options);
        Task<MediaFile> SelectPhotoAsync(CameraMediaStorageOptions options);
    }

    /// <summary>
    /// The device's camera takes a blank picture (a white 8x8 JPEG); it has no photo gallery.
    /// </summary>
    public class MediaPicker : IMediaPicker
    {
        public bool IsCameraAvailable
        {
            get { return true; }
        }

        public bool IsPhotosSupported
        {
            get { return false; }
        }

        public Task<MediaFile> TakePhotoAsync(CameraMediaStorageOptions options)
        {
            var picture = BlankJpeg();
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".jpg");
            if (options != null && options.SaveMediaOnCapture)
                File.WriteAllBytes(path, picture);
            return Task.FromResult(new MediaFile(path, new MemoryStream(picture)));
        }

        // One grey-scale 8x8 block, all white: quantisation 1, a DC value of 1016 and no AC terms,
        // with one-symbol Huffman tables.
        static byte[] BlankJpeg()
        {
            var jpeg = new List<byte> { 0xFF, 0xD8, 0xFF, 0xDB, 0x00, 0x43, 0x00 };
            jpeg.AddRange(Enumerable.Repeat((byte)1, 64));
            jpeg.AddRange(new byte[] { 0xFF, 0xC0, 0x00, 0x0B, 0x08, 0x00, 0x08, 0x00, 0x08, 0x01, 0x01, 0x11, 0x00 });
            foreach (var (table, symbol) in new[] { ((byte)0x00, (byte)0x0A), ((byte)0x10, (byte)0x00) })
            {
                jpeg.AddRange(new byte[] { 0xFF, 0xC4, 0x00, 0x14, table, 0x01 });
                jpeg.AddRange(new byte[15]);
                jpeg.Add(symbol);
            }
            // Scan: DC code "0", the value 1111111000, end of block "0", padded with ones.
            jpeg.AddRange(new byte[] { 0xFF, 0xDA, 0x00, 0x08, 0x01, 0x01, 0x00, 0x00, 0x3F, 0x00, 0x7F, 0x0F, 0xFF, 0xD9 });
            return jpeg.ToArray();
        }

        public Task<MediaFile> SelectPhotoAsync(CameraMediaStorageOptions options)
        {
            throw new NotSupportedException("No photo gallery on this device.");
        }
    }

    public class SoundFile
    {
        public string Filename { get; set; }
        public TimeSpan Duration { get; set; }
    }

    public interface ISoundService
    {
        Task<SoundFile> PlayAsync(string filename);
    }

    /// <summary>
    /// Plays a sound by telling the host which file it is; the sound has no length of its own here.
    /// </summary>
    public class SoundService : ISoundService
    {
        public static event Action<string> Playing;

        public Task<SoundFile> PlayAsync(string filename)
        {
            Playing?.Invoke(filename);
            return Task.FromResult(new SoundFile { Filename = filename, Duration = TimeSpan.Zero });
        }
    }
}
