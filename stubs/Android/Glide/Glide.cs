// Stand-in for Glide (Com.Bumptech.Glide): a load into an image view only makes the view remember
// the address it was given; nothing is downloaded.
using Android.Content;
using Android.Widget;

namespace Com.Bumptech.Glide
{
    public class Glide : Java.Lang.Object
    {
        public static RequestManager With(Context context) => new RequestManager();
    }

    public class RequestManager : Java.Lang.Object
    {
        public RequestBuilder Load(string model) => new RequestBuilder(model);
    }

    public class RequestBuilder : Java.Lang.Object
    {
        readonly string model;
        internal RequestBuilder(string model) { this.model = model; }
        public Request.RequestOptions Options { get; private set; }
        public RequestBuilder Apply(Request.RequestOptions options) { Options = options; return this; }
        /// <summary>
        /// Options stored by Apply, such as FitCenter, play no part here, while Glide applies those
        /// transformations to the image it decodes.
        /// </summary>
        public void Into(ImageView view) => view.Image = model;
    }
}

namespace Com.Bumptech.Glide.Load
{
    public interface ITransformation { }
}

namespace Com.Bumptech.Glide.Request
{
    public class RequestOptions : Java.Lang.Object
    {
        public Load.ITransformation[] Transformations { get; private set; }
        public RequestOptions Transforms(params Load.ITransformation[] transformations) { Transformations = transformations; return this; }
    }
}

namespace Com.Bumptech.Glide.Load.Resource.Bitmap
{
    public class FitCenter : Java.Lang.Object, ITransformation
    {
        public FitCenter() { }
        public FitCenter(Context context) { }
    }
}
