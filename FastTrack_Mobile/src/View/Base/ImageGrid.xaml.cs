/*
 * Lays out a sequence of images as rows of tappable ImageButtons inside Stack, and reports a tap
 * by handing the tapped source item to a bound command. Any change to the source, size, per-row
 * count or spacing, or to the control's integer width, calls Refresh. Refresh discards every row
 * and rebuilds them all from the current values. It then sets the control's own HeightRequest from
 * the row count and calls ForceUpdateSize on each enclosing DynamicViewCell. A tap is traced back
 * to its source item by counting buttons across the rows, so button order has to follow the
 * enumeration order of ImagesSource.
 */
using System;
using System.Collections;
using System.Windows.Input;
using Xamarin.Forms;

namespace FastTrack_Mobile.View.Base
{
    public partial class ImageGrid : ContentView
    {
        /// <summary>
        /// Refresh sets string and ImageSource items as image sources; an item of any other type
        /// still gets a button, but with no image.
        /// </summary>
        public static readonly BindableProperty ImagesSourceProperty = BindableProperty.Create(
            nameof(ImagesSource),
            typeof(IEnumerable),
            typeof(ImageGrid),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: ImagesSourcePropertyChanged);

        /// <summary>
        /// Used as the image side length only while ImagesPerRow is 0 or less; with a fixed per-row
        /// count the size is derived from the width instead.
        /// </summary>
        public static readonly BindableProperty ImageSizeProperty = BindableProperty.Create(
            nameof(ImageSize),
            typeof(int),
            typeof(ImageGrid),
            defaultValue: 50,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: ImageSizePropertyChanged);

        /// <summary>
        /// 0 (the default) or less fits as many images per row as the width allows; a positive
        /// value fixes the count and makes the image size follow the width.
        /// </summary>
        public static readonly BindableProperty ImagesPerRowProperty = BindableProperty.Create(
            nameof(ImagesPerRow),
            typeof(int),
            typeof(ImageGrid),
            defaultValue: 0,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: ImagesPerRowPropertyChanged);

        /// <summary>
        /// Used as the gap between images in a row and between rows, and counted once per row in
        /// the control's height.
        /// </summary>
        public static readonly BindableProperty ImageSpacingProperty = BindableProperty.Create(
            "ImageSpacing",
            typeof(int),
            typeof(ImageGrid),
            defaultValue: 50,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: ImageSpacingPropertyChanged);

        /// <summary>
        /// The command is executed with the tapped source item, not with the button.
        /// </summary>
        public static readonly BindableProperty ImageTappedCommandProperty = BindableProperty.Create(
            "ImageTappedCommand",
            typeof(Object),
            typeof(ImageGrid),
            defaultValue: null,
            defaultBindingMode: BindingMode.Default);


        public ImageGrid()
        {
            InitializeComponent();
            SizeChanged += ImageGrid_SizeChanged;
        }

        public IEnumerable ImagesSource
        {
            get { return GetValue(ImagesSourceProperty) as IEnumerable; }
            set { SetValue(ImagesSourceProperty, value); }
        }

        public int ImageSize
        {
            get { return (int)GetValue(ImageSizeProperty); }
            set { SetValue(ImageSizeProperty, value); }
        }

        public int ImagesPerRow
        {
            get { return (int)GetValue(ImagesPerRowProperty); }
            set { SetValue(ImagesPerRowProperty, value); }
        }

        public int ImageSpacing
        {
            get { return (int)GetValue(ImageSpacingProperty); }
            set { SetValue(ImageSpacingProperty, value); }
        }

        public ICommand ImageTappedCommand
        {
            get { return (ICommand)GetValue(ImageTappedCommandProperty); }
            set { SetValue(ImageTappedCommandProperty, value); }
        }

        /// <summary>
        /// Truncated width at the last rebuild, compared in ImageGrid_SizeChanged.
        /// </summary>
        private int LastWidth { get; set; }

        private void ImageGrid_SizeChanged(object sender, EventArgs e)
        {
            // SizeChanged also fires for height changes, including those Refresh causes by setting
            // HeightRequest; comparing only the width keeps those from rebuilding the grid again.
            if ((int)Width != LastWidth)
            {
                LastWidth = (int)Width;
                Refresh();
            }
        }
        
        private static void ImagesSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as ImageGrid)?.Refresh();
        }

        private static void ImageSizePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as ImageGrid)?.Refresh();
        }

        private static void ImagesPerRowPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as ImageGrid)?.Refresh();
        }

        private static void ImageSpacingPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as ImageGrid)?.Refresh();
        }

        public void Refresh()
        {
            Stack.Children.Clear();

            // With no source the grid stays empty and HeightRequest keeps its previous value.
            if (ImagesSource == null)
                return;
            
            // Fits as many cells of image plus spacing as the width allows, e.g. Width 321 with
            // the defaults 50 and 50 gives 320 / 100 = 3 per row; a result of 0 puts each image in
            // its own row, because the row check below then passes after every image.
            int imagesPerRow = (int)((Width - 1) / (ImageSize + ImageSpacing));
            int imageSize = ImageSize;
            if (ImagesPerRow > 0)
            {
                imagesPerRow = ImagesPerRow;
                // A fixed count splits the width evenly and subtracts the spacing, e.g. Width 321
                // at 4 per row gives 320 / 4 - 50 = 30.
                imageSize = (int)(Width - 1) / imagesPerRow - ImageSpacing;
            }

            Stack.Spacing = ImageSpacing;

            StackLayout row = null;
            int rowCount = 0;
            foreach (var imageName in ImagesSource)
            {
                // Rows are created lazily, so no empty row is added when the item count is an
                // exact multiple of imagesPerRow.
                if (row == null)
                {
                    row = new StackLayout()
                    {
                        Orientation = StackOrientation.Horizontal,
                        Spacing = ImageSpacing,
                        HeightRequest = imageSize,

                    };
                }

                var image = new ImageButton()
                {
                    HeightRequest = imageSize,
                    WidthRequest = imageSize,
                    BackgroundColor = Color.Transparent,
                    Aspect = Aspect.AspectFill
                };
                image.Clicked += Button_Clicked;
                
                // Xamarin.Forms converts a string to an ImageSource implicitly.
                if (imageName is string)
                    image.Source = imageName as string;
                else if (imageName is ImageSource)
                    image.Source = imageName as ImageSource;

                row.Children.Add(image);

                ++rowCount;
                if (rowCount >= imagesPerRow)
                {
                    rowCount = 0;
                    Stack.Children.Add(row);
                    row = null;
                }
            }

            // Adds the last, partly filled row.
            if (row != null)
                Stack.Children.Add(row);

            // Override request height of containing ContenView
            int gridHeight = imageSize + ImageSpacing;
            // Each row counts as one image height plus one spacing, e.g. 7 images at 3 per row
            // make 3 rows, and with size 50 and spacing 50 a height of 300.
            HeightRequest = Stack.Children.Count * gridHeight;

            // Force parent items to resize
            Element parent = Parent;
            while (parent != null)
            {
                var dynamicCell = parent as DynamicViewCell;
                dynamicCell?.ForceUpdateSize();

                parent = parent.Parent;
            }

        }

        /// <summary>
        /// Turns the tapped button into its flat position across all rows, then walks ImagesSource
        /// to the item at that position.
        /// </summary>
        private void Button_Clicked(object sender, EventArgs e)
        {
            if (ImageTappedCommand != null)
            {
                var button = sender as ImageButton;
                if (button != null)
                {
                    // Find index
                    int index = 0;
                    bool found = false;

                    // Each row before the tapped one adds its full count, and the tapped row adds
                    // the button's position within it, e.g. the second button of the third row at
                    // 3 per row gives 3 + 3 + 1 = 7.
                    foreach (var child in Stack.Children)
                    {
                        var row = child as StackLayout;

                        if (row != null)
                        {
                            if (row.Children.Contains(button))
                            {
                                index += row.Children.IndexOf(button);
                                found = true;
                                break;
                            }
                            else
                            {
                                index += row.Children.Count;
                            }
                        }
                    }

                    // A button that is not in any current row is ignored.
                    if (!found)
                        return;

                    int count = 0;
                    foreach (var image in ImagesSource)
                    {
                        // If CanExecute refuses the matching item, the loop continues without
                        // another match, so nothing is executed.
                        if (count == index && ImageTappedCommand.CanExecute(image))
                        {
                            ImageTappedCommand.Execute(image);
                            return;
                        }

                        ++count;
                    }
                }
            }
        }
    }
}
