using Android.Widget;

namespace ServiceTimesheet.App.Native.Providers
{
    public class Utility
    {
        /// <summary>
        /// Sets the list height so every row shows without scrolling inside the list.
        /// </summary>
        public static void setListViewHeightBasedOnChildren(ListView listView)
         {
             if (listView == null) return;
     
              IListAdapter listAdapter = listView.Adapter;
              if (listAdapter == null)
                  return;
     
              int totalHeight = listView.PaddingTop + listView.PaddingBottom;
              
              for (int i = 0; i < listView.Count; i++) 
              {
                  var listItem = listAdapter.GetView(i, null, listView);
                  // This compares the exact type, so subclasses of ViewGroup do not get the layout
                  // parameters set here.
                  if(listItem.GetType()==typeof(Android.Views.ViewGroup))
                  {
                      listItem.LayoutParameters = new LinearLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.WrapContent);                        
                  }
                  
                  // Measure(0,0) uses unspecified specs, so each row reports its natural height.
                  listItem.Measure(0,0);
                  totalHeight += listItem.MeasuredHeight;
              }
              
              // Adds one divider between each pair of rows, e.g. 3 rows get 2 dividers and no rows none.
              listView.LayoutParameters.Height = totalHeight + (listView.DividerHeight * System.Math.Max(listView.Count - 1, 0));
         }
    }
}
