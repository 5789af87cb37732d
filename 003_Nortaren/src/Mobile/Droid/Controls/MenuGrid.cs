/*
 * Builds a scrollable vertical menu of sections. Each section gets a header, followed by its
 * items, and every one of them is inflated with an MvvmCross binding context from templates set by
 * XML attributes. SectionsDictionary takes a sequence of sections, while SingleSection wraps one
 * item sequence as the only section; both only store the data and post FillView to the UI queue.
 * FillView throws away the old views and rebuilds everything. It lays items out as rows of
 * NumColumns equal-width cells when ApplicationConstants.UseTiledMenu is set, and as a plain list
 * otherwise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Cirrious.MvvmCross.Binding.ExtensionMethods;
using Cirrious.MvvmCross.Views;

namespace Nortaren.Mobile.Droid.Controls
{
    public class MenuGrid : ScrollView
    {
        /// <summary>
        /// Layout resource ids read once in InitAttrs and used for every item and header. They are
        /// 0 when the attribute is missing.
        /// </summary>
        private int defaultSectionItemTemplate;
        private int defaultSectionHeaderTemplate;
        private bool isInGridMode;
        private IEnumerable sectionsDictionary;
        private IEnumerable rawSingleSection;
        /// <summary>
        /// Keeps a reference to every binding context created by the last FillView. It is cleared
        /// at the start of each rebuild and by Clean.
        /// </summary>
        private List<MvxAndroidBindingContext> bindingContextsList = new List<MvxAndroidBindingContext>();
        
        public MenuGrid(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            InitAttrs(attrs);
        }
        
        public int NumColumns { get; set; }

        public bool IsInGridMode { get; set; }

        public IEnumerable SectionsDictionary
        {
            get
            {
                return this.sectionsDictionary;
            }

            set
            {
                // The check is by reference, so assigning the same collection again after changing
                // its contents does not rebuild the menu.
                if (value == this.sectionsDictionary)
                {
                    return;
                }

                this.sectionsDictionary = value;
                // Post runs FillView later on the UI thread, after the current work, so several
                // assignments in a row each queue their own full rebuild.
                this.Post(this.FillView);
            }
        }

        public IEnumerable SingleSection
        {
            get
            {
                return this.rawSingleSection;
            }

            set
            {
                // Null and the same raw sequence as before are ignored. After Clean the stored
                // reference is null, so the same instance is accepted again.
                if (value == null || value == null || value == this.rawSingleSection)
                {
                    return;
                }

                this.rawSingleSection = value;
                // The sequence becomes the only element of a new list, so FillView treats it as
                // one section with one header.
                this.sectionsDictionary = new List<object>
                {
                    this.rawSingleSection
                };

                this.Post(this.FillView);
            }
        }

        private void InitAttrs(IAttributeSet attrs)
        {
            var typedArray = Context.ObtainStyledAttributes(attrs, Resource.Styleable.MenuGrid);
            this.defaultSectionItemTemplate = typedArray.GetResourceId(Resource.Styleable.MenuGrid_sectionItemDefaultTemplate, 0);
            this.defaultSectionHeaderTemplate = typedArray.GetResourceId(Resource.Styleable.MenuGrid_sectionHeaderDefaultTemplate, 0);

            typedArray.Recycle();
        }

        private void FillView()
        {
            // A ScrollView may hold only one direct child. All old content is therefore removed,
            // and everything is rebuilt inside the single rootLayout.
            this.RemoveAllViews();

            var rootLayout = new LinearLayout(this.Context);
            rootLayout.Orientation = Orientation.Vertical;
            rootLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

            // A width of 0 with weight 1 makes the cells in a row share its width equally. A short
            // last row spreads its cells over the full width. One params object serves every cell.
            var itemParams = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.WrapContent, 1f);

            this.bindingContextsList.Clear();
            foreach (var section in this.sectionsDictionary ?? new object[0])
            {
                // The header binds to the section object itself, so the header template's bindings
                // work against the section and not against one of its items.
                var context = new MvxAndroidBindingContext(
                this.Context,
                this.Context as IMvxLayoutInflater,
                section);

                bindingContextsList.Add(context);

                var headerView = context.BindingInflate(this.defaultSectionHeaderTemplate, null);
                rootLayout.AddView(headerView);
        
                if (ApplicationConstants.UseTiledMenu)
                {
                    // Rounds up so a partial last row is kept. For example, 7 items in 3 columns
                    // give ceil(7 / 3.0) = 3 rows, with cells 0–2, 3–5 and 6.
                    int rowsAmount = (int)Math.Ceiling((section as IEnumerable).Count() / (double)this.NumColumns);

                    for (int i = 0; i < rowsAmount; i++)
                    {
                        var rowLayout = new LinearLayout(this.Context);
                        rowLayout.Orientation = Orientation.Horizontal;
                        rowLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

                        for (int k = 0; k < this.NumColumns; k++)
                        {
                            int itemPosition = i * this.NumColumns + k;
                            // Stops the last row at the end of the section. In the 7-item example,
                            // position 7 ends row 2 after one cell.
                            if ((section as IEnumerable).Count() <= itemPosition)
                            {
                                break;
                            }

                            object itemSource = (section as IEnumerable).ElementAt(itemPosition);

                            var itemContext = new MvxAndroidBindingContext(
                                this.Context,
                                this.Context as IMvxLayoutInflater,
                                itemSource);

                            bindingContextsList.Add(itemContext);
                            var itemView = itemContext.BindingInflate(defaultSectionItemTemplate, null);
                            rowLayout.AddView(itemView, itemParams);
                        }

                        rootLayout.AddView(rowLayout);
                    }
                }
                else
                {
                    // Without tiling, each item is added straight to the vertical root with no
                    // layout params, giving one item per line.
                    foreach (var item in (section as IEnumerable))
                    {
                        var itemContext = new MvxAndroidBindingContext(
                                this.Context,
                                this.Context as IMvxLayoutInflater,
                                item);

                        bindingContextsList.Add(itemContext);
                        var itemView = itemContext.BindingInflate(defaultSectionItemTemplate, null);
                        rootLayout.AddView(itemView);
                    }
                }
            }

            // The ScrollView gets its single child only after all sections are built.
            this.AddView(rootLayout);     

        }

        /// <summary>
        /// Drops the data and the binding contexts but leaves the views already shown in place
        /// until the next FillView replaces them.
        /// </summary>
        public void Clean()
        {
            this.sectionsDictionary = null;
            this.rawSingleSection = null;
            this.bindingContextsList.Clear();
        }

        /// <summary>
        /// Only asks for a redraw and a new layout. It does not rebuild the views from the data.
        /// </summary>
        public void Update()
        {
            this.Invalidate();
            this.RequestLayout();
        }
    }
}
