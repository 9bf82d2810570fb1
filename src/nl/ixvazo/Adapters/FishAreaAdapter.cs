/*
 * Feeds the water list. It holds the caller's list of FishArea items and, for each row, reuses the
 * recycled view when the list offers one or inflates listitem_fisharea otherwise, then sets the
 * row's name.
 */
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using IxvaZo.BL;
using Resource = nl.ixvazo.Resource;

namespace IxvaZo.Adapters
{
    /// <summary>
    /// The rows of the water list: one row a water, showing its name.
    /// </summary>
    public class FishAreaAdapter : BaseAdapter<FishArea>
    {
        private readonly Activity _context;
        private readonly List<FishArea> _items;

        public FishAreaAdapter(Activity context, List<FishArea> items)
        {
            _context = context;
            // The caller's list is kept by reference, not copied.
            _items = items;
        }

        public override FishArea this[int position] => _items[position];

        public override int Count => _items.Count;

        public override long GetItemId(int position)
        {
            // The position serves as the row id, so an id does not follow its water if the list
            // changes order.
            return position;
        }

        public FishArea GetItemAtPosition(int position)
        {
            return _items[position];
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? LayoutInflater.From(_context).Inflate(Resource.Layout.listitem_fisharea, parent, false);
            view.FindViewById<TextView>(Resource.Id.txtFishareaName).Text = _items[position].Name;
            return view;
        }
    }
}
