/*
 * Shows one storage or food box in one of three modes picked by the constructor: editing it,
 * viewing it read-only, or creating a new one. The page's controls and tap handlers are set up
 * from the box passed in. Saving writes the box to the local context and, when a connection is
 * reported, remotely, then rewrites the navigation stack so the page beneath is rebuilt. Tapping
 * the photo strip adds a camera photo or removes a photo, both acting on the shared currentBox
 * field. In view mode the find button opens a QR scanner that compares scanned text to the box id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing.Net.Mobile.Forms;

namespace norvinex
{
	public partial class BoxPage : ContentPage
    {
        /// <summary>
        /// Box the page acts on; the constructor points it at the box passed in, so photo changes
        /// made through it are also seen through that box.
        /// </summary>
        private Box currentBox = new Box();
        /// <summary>
        /// Filled from the app context in the main constructor and set as owner of any box this
        /// page saves.
        /// </summary>
        private User currentUser = new User();
        /// <summary>
        /// Page mode flags: isEditing comes from the caller, and isInfo is true only when the box
        /// has an owner and is not being edited.
        /// </summary>
        bool isEditing, isInfo;
		/// <summary>
		/// Polled at save and delete time to choose whether the remote call runs after the local
		/// one.
		/// </summary>
		IConnectivity connectivity = Plugin.Connectivity.CrossConnectivity.Current;

		/// <summary>
		/// Held as a field so the torch button's handler, which runs later, can reach the scanner
		/// page built in FindBoxQR.
		/// </summary>
		ZXingScannerPage scanPage;

		/// <summary>
		/// Builds only the XAML controls; no mode, texts or handlers are set, so the main
		/// constructor is needed for a working page.
		/// </summary>
		public BoxPage()
        {
            InitializeComponent();
		}

        public BoxPage(Box.BoxType type, Box box, bool isEditing)
        {
                // Controls must exist before any of the assignments below touch them.
                InitializeComponent();
                NavigationPage.SetHasNavigationBar(this, false);

                // The user is read before the tap handlers are wired, because the save handler
                // copies it into the box it builds.
                currentUser = App.context.GetCurrentUser();

                expirationDateLabel.Text = DependencyService.Get<ILocalization>().GetTranslatedText("expirationDate");
                // Only food boxes show an expiration date; each mode branch below sets this
                // visibility again.
                expirationDateLabel.IsVisible = (type == Box.BoxType.Food);
                expirationDate.IsVisible = (type == Box.BoxType.Food);

                this.isEditing = isEditing;

                currentBox = box;

                // Edit mode: every field can be changed and the find/delete button becomes a
                // delete button.
                if (isEditing)
                {
                    boxName.IsVisible = true;

                    boxName.Text = box.name;

                    boxLocation.Text = box.location;

                    boxContent.Text = box.content;

                    if (type == Box.BoxType.Food)
                    {
                        boxInfoTitle.Text = DependencyService.Get<ILocalization>().GetTranslatedText("editFoodBox");
                        expirationDateLabel.IsVisible = true;
                        expirationDate.IsVisible = true;
                        clockIcon.IsVisible = true;

                        // Loads the stored date into the picker so saving without touching it
                        // keeps the same value.
                        expirationDate.Date = box.expirationDate;
                        expirationDate.IsEnabled = true;
                    }
                    else
                    {
                        boxInfoTitle.Text = DependencyService.Get<ILocalization>().GetTranslatedText("editStorageBox");
                        expirationDateLabel.IsVisible = false;
                        expirationDate.IsVisible = false;
                        clockIcon.IsVisible = false;
                    }

                    boxIcon.IsVisible = true;

                    boxLocation.IsEnabled = true;
                    boxContent.IsEnabled = true;

                    findDeleteButton.Text = DependencyService.Get<ILocalization>().GetTranslatedText("deleteBox");
                    bottomButton.Text = DependencyService.Get<ILocalization>().GetTranslatedText("saveChanges");
                    bottomButton.BackgroundColor = (Color)Application.Current.Resources["red"];
                    safeArea.BackgroundColor = (Color)App.Current.Resources["red"];
                }
                else if (box.owner != null)
                {
                    isInfo = true;

                    boxInfoTitle.Text = box.name;
                    boxName.IsVisible = false;
                    boxLocation.Text = box.location;
                    boxContent.Text = box.content;

                    if (type == Box.BoxType.Food)
                    {
                        expirationDateLabel.IsVisible = true;
                        expirationDate.IsVisible = true;
                        clockIcon.IsVisible = true;

                        expirationDate.Date = box.expirationDate;
                        // The date stays visible but locked in view mode.
                        expirationDate.IsEnabled = false;
                    }
                    else
                    {
                        expirationDateLabel.IsVisible = false;
                        expirationDate.IsVisible = false;
                        clockIcon.IsVisible = false;
                    }

                    boxIcon.IsVisible = false;

                    boxLocation.IsEnabled = false;
                    boxContent.IsEnabled = false;

                    findDeleteButton.Text = DependencyService.Get<ILocalization>().GetTranslatedText("findBox");
                    bottomButton.Text = DependencyService.Get<ILocalization>().GetTranslatedText("editBox");
                    bottomButton.BackgroundColor = (Color)Application.Current.Resources["grayText"];
                    safeArea.BackgroundColor = (Color)App.Current.Resources["grayText"];

                }
                else
                {
                    // New-box mode: owner is null and not editing, so empty fields show
                    // placeholders and there is nothing yet to find or delete.
                    isInfo = false;
                    boxName.Placeholder = DependencyService.Get<ILocalization>().GetTranslatedText("boxName");
                    boxLocation.Placeholder = DependencyService.Get<ILocalization>().GetTranslatedText("boxLocation");
                    boxContent.Placeholder = DependencyService.Get<ILocalization>().GetTranslatedText("boxContent");

                    // Only Food and Storage set a title; any other type leaves the title as it was
                    // in the XAML.
                    if (type == Box.BoxType.Food)
                    {
                        boxInfoTitle.Text = DependencyService.Get<ILocalization>().GetTranslatedText("addNewFoodBox");
                    }
                    else if (type == Box.BoxType.Storage)
                    {
                        boxInfoTitle.Text = DependencyService.Get<ILocalization>().GetTranslatedText("addNewStorageBox");
                    }

                    if (type == Box.BoxType.Food)
                    {
                        expirationDateLabel.IsVisible = true;
                        expirationDate.IsVisible = true;
                        clockIcon.IsVisible = true;

                        expirationDate.IsEnabled = true;
                    }
                    else
                    {
                        expirationDateLabel.IsVisible = false;
                        expirationDate.IsVisible = false;
                        clockIcon.IsVisible = false;
                    }

                    boxIcon.IsVisible = true;

                    boxLocation.IsEnabled = true;
                    boxContent.IsEnabled = true;

                    // Hidden because a box not yet saved has nothing to delete or scan for.
                    findDeleteButton.IsVisible = false;
                    bottomButton.Text = DependencyService.Get<ILocalization>().GetTranslatedText("addBox");
                    bottomButton.BackgroundColor = (Color)Application.Current.Resources["red"];
                    safeArea.BackgroundColor = (Color)App.Current.Resources["red"];
                }

                //placeholder when location is empty
                if (string.IsNullOrEmpty(boxLocation.Text))
                    boxLocation.Placeholder = DependencyService.Get<ILocalization>().GetTranslatedText("boxLocation");

                //placeholder when content is empty
                if (string.IsNullOrEmpty(boxContent.Text))
                    boxContent.Placeholder = DependencyService.Get<ILocalization>().GetTranslatedText("boxContent");
                
                backButton.Text = "← " + DependencyService.Get<ILocalization>().GetTranslatedText("back");
                boxDetailsLabel.Text = DependencyService.Get<ILocalization>().GetTranslatedText("boxDetails");
                photosLabel.Text = DependencyService.Get<ILocalization>().GetTranslatedText("photos");

                var backButtonTap = new TapGestureRecognizer();
                backButton.GestureRecognizers.Add(backButtonTap);
                // The edit page is opened without animation, so it is also closed without
                // animation; other modes use the default pop.
                backButtonTap.Tapped += async (sender, e) =>
                {
                    if (isEditing)
                        await Navigation.PopAsync(false);
                    else
                        await Navigation.PopAsync();
                };

                var bottomButtonTap = new TapGestureRecognizer();
                bottomButton.GestureRecognizers.Add(bottomButtonTap);
                bottomButtonTap.Tapped += (sender, e) =>
                {
                    // In edit and new modes the tap saves; in view mode it pushes a new page for
                    // the same box in edit mode.
                    if (!isInfo)
                    {
                        //update box
                        Box boxToSave = new Box
                        {
                            id = box.id,
                            owner = currentUser,
                            name = boxName.Text,
                            location = boxLocation.Text,
                            typeOfBox = type,
                            content = boxContent.Text,
                            thumbnailSource = box.thumbnailSource,
                            images = box.images,
                            lastUpdate = Constants.GetTimestamp(),
                            isActive = true
                        };

                        // The expiration date is copied only for food boxes, so a storage box is
                        // saved with the Box default for that field.
                        if (type == Box.BoxType.Food)
                        {
                            boxToSave.expirationDate = expirationDate.Date;
                        }

                        SaveBox(boxToSave);
                    }
                    else
                    {
                        //edit box
                        Navigation.PushAsync(new BoxPage(type, box, true), false);
                    }
                };

                // The delete handler is wired only in edit mode and the find handler only in view
                // mode; new mode hides the button, so it gets neither.
                if (isInfo)
                {
                    findDeleteButton.Clicked += FindBoxQR;
                }
                else if (isEditing)
                {
                    findDeleteButton.Clicked += DeleteBox;
                }
                    

                var images = new List<ImageResource>();
                // A new box has no photos yet, so the strip holds only the small add-photo tile.
                if (!isEditing && box.owner == null)
                    images.Add(new ImageResource { Width = 24, Height = 24, Source = "add_photo.jpg" });
                else
                {
                    // When the box has photos, the thumbnail comes first and the other images
                    // follow it in their stored order.
                    if (box.thumbnailSourceXamarin != null)
                        images.Add(new ImageResource { Width = 64, Height = 64, Source = box.thumbnailSourceXamarin });


                    if (box.images != null)
                        box.images.ForEach((i) => {
                            images.Add(new ImageResource { Width = 64, Height = 64, Source = i.sourceXamarin });
                        });

                    // In edit mode every existing photo can be removed and an add tile is added at
                    // the end; view mode shows the photos only.
                    if (isEditing)
                    {
                        images.ForEach((i) => { i.Removeable = true; });
                        images.Add(new ImageResource { Width = 24, Height = 24, Source = "add_photo.jpg" });
                    }
                }

                photosList.FlowItemsSource = images;
                // The first layout uses one column per tile; OnSizeAllocated then replaces this
                // with a count based on width.
                photosList.FlowColumnCount = images.Count;
                // Every tapped tile goes to AddPhotoToBox, which decides by the tile's source
                // whether to add or remove a photo.
                photosList.FlowItemTapped += async (sender, e) => {
                    await AddPhotoToBox(e.Item);
                };
        }

        /// <summary>
        /// Saves the given box locally first, then remotely when connected, and replaces the page
        /// beneath this one so returning shows fresh data.
        /// </summary>
        void SaveBox(Box box)
        {
            if (isEditing)
	        {
                // The local result is kept as isSaved; with a connection the remote result then
                // replaces it.
                box.isSaved = box.UpdateInContext();

		        if(connectivity.IsConnected)
		        {					
                    box.isSaved = box.Update();
		        }
		        else
		        {
					// Offline, the box stays saved only in the context, and the user is told.
					alertOfNoInternetConnection();
		        }

                // Stack at this point: [..., view page, this edit page]; the old view page at
                // Count - 2 is removed.
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);

                // A view page is put back in its place; the box now has an owner, so the new page
                // opens in view mode with the saved values.
                Navigation.InsertPageBefore(new BoxPage(box.typeOfBox, box, false), this);

                // Leaves without animation, so the rebuilt view page shows up in place.
                Navigation.PopAsync(false);
	        }
			else
			{
                // The owner is set again here before the local save.
                box.owner = currentUser;
                box.isSaved = box.SaveInContext();

		        if(connectivity.IsConnected)
		        {					
                    box.isSaved = box.Save();
		        }
		        else
		        {
					alertOfNoInternetConnection();
		        }

                // Stack at this point: [..., list page, this new-box page]; the list page below is
                // swapped for a new HomePage of the same type so it lists the new box.
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);

                Navigation.InsertPageBefore(new HomePage(box.typeOfBox), this);

                Navigation.PopAsync();
			}
		}

        /// <summary>
        /// Handles a tap on a photo tile: a FileImageSource tile (the add tile is built from a file
        /// name) starts the camera flow, and any other tile, in edit mode only, asks to remove that
        /// photo.
        /// </summary>
        public async Task AddPhotoToBox(object image)
        {
            // The flow view hands tapped items over as object; this cast expects the ImageResource
            // tiles built on this page.
            ImageResource resource = (ImageResource)image;

            if (resource.Source is FileImageSource)
            {
                // The confirmation result is handled in a continuation, so the camera work is sent
                // back to the main thread below.
                await DisplayAlert(DependencyService.Get<ILocalization>().GetTranslatedText("saveNewBoxPagePhotoAlertTitle"),
                                       DependencyService.Get<ILocalization>().GetTranslatedText("saveNewBoxPagePhotoAlertMessage"),
                      DependencyService.Get<ILocalization>().GetTranslatedText("yes"), DependencyService.Get<ILocalization>().GetTranslatedText("no")).ContinueWith(t =>
                {
                    if (t.Result == true)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {


                            Plugin.Media.Abstractions.MediaFile mediaFile = null;

                            // Both checks must pass; if either fails the user is told and nothing
                            // changes.
                            if (!Plugin.Media.CrossMedia.Current.IsCameraAvailable ||
                            !Plugin.Media.CrossMedia.Current.IsTakePhotoSupported)
                            {
                                await DisplayAlert("No Camera", ":( No camera available.", "OK");
                                return;
                            }

                            // A cancelled capture throws TaskCanceledException, which ends the
                            // flow with the box unchanged.
                            try
                            {
                                mediaFile = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                                {
                                    Directory = "MediaPickerSample"
                                });
                            }
                            catch (TaskCanceledException)
                            {
                                return;
                            }

                            // A null result also ends the flow with no change.
                            if (mediaFile == null)
                                return;

                            // The photo is copied into memory so the media file and its stream can
                            // be disposed before the resize.
                            var memoryStream = new System.IO.MemoryStream();

                            using (mediaFile)
                            using (var photoStream = mediaFile.GetStream())
                                CopyStream(photoStream, memoryStream);

                            byte[] imageData = memoryStream.ToArray();
                            // Each photo is shrunk to 64 by 64 pixels before it is stored as
                            // Base64 text.
                            var resizedImage = ResizeImage(imageData, 64, 64);
                            var base64Source = Convert.ToBase64String(resizedImage);
                            // The first photo becomes the thumbnail; later photos go into the
                            // images collection, created on first use.
                            if (string.IsNullOrEmpty(currentBox.thumbnailSource))
                            {
                                currentBox.thumbnailSource = base64Source;
                            }
                            else
                            {
                                if (currentBox.images == null)
                                    currentBox.images = new System.Collections.ObjectModel.ObservableCollection<BoxImage>();

                                currentBox.images.Add(new BoxImage { source = base64Source });
                            }

                            // The strip is rebuilt: thumbnail, then images, all removable, then
                            // the add tile; the column count is left unchanged.
                            var images = new List<ImageResource>();

                            images.Add(new ImageResource { Removeable = true, Width = 64, Height = 64, Source = currentBox.thumbnailSourceXamarin });

                            if (currentBox.images != null)
                                currentBox.images.ForEach((i) =>
                                {
                                    images.Add(new ImageResource { Removeable = true, Width = 64, Height = 64, Source = i.sourceXamarin });
                                });

                            images.Add(new ImageResource { Width = 24, Height = 24, Source = "add_photo.jpg" });

                            photosList.FlowItemsSource = images;

                        });
                    }
                });
            }
            else if (this.isEditing)
            {
                // Written inside the continuation; the await on that continuation means the value
                // is set before it is checked below.
                bool photoRemoved = false;
                await DisplayAlert(DependencyService.Get<ILocalization>().GetTranslatedText("deletePhoto"),
                                   DependencyService.Get<ILocalization>().GetTranslatedText("deletePhotoConfirmation"),
                                   DependencyService.Get<ILocalization>().GetTranslatedText("yes"),
                                   DependencyService.Get<ILocalization>().GetTranslatedText("no")).ContinueWith(t =>
                                   
                {
                    if (t.Result == true)
                    {
                        // With no extra images the tapped photo can only be the thumbnail, so it
                        // is cleared by setting it to an empty string.
                        if (currentBox.images == null || currentBox.images.Count == 0)
                        {
                            currentBox.thumbnailSource = "";
                            photoRemoved = true;
                        }
                        else
                        {
                            BoxImage imgToRemove = null;
                            // Matches the tapped tile by comparing image sources; if several
                            // match, the last one is removed. A tapped thumbnail does not match,
                            // so it is left alone when other images exist.
                            currentBox.images.ForEach((i) =>
                            {
                                if (i.sourceXamarin.Equals(resource.Source))
                                    imgToRemove = i;
                            });
                            if (imgToRemove != null)
                            {
                                currentBox.images.Remove(imgToRemove);
                                photoRemoved = true;
                            }

                        }
                    }
                });

                if (photoRemoved)
                {
                    // The page is rebuilt in edit mode from the changed box and this one is popped
                    // without animation, which makes the refresh look instant.
                    Navigation.InsertPageBefore(new BoxPage(currentBox.typeOfBox, currentBox, true), this);
                    await Navigation.PopAsync(false);

                }
            }

        }

        /// <summary>
        /// Confirms, then deletes the box locally and, when connected, remotely, and on success
        /// goes back past the view page as well.
        /// </summary>
        public void DeleteBox(Object sender, EventArgs e)
        {
			string deleteAlertTitle = DependencyService.Get<ILocalization>().GetTranslatedText("boxInfoPageDeleteAlertTitle");
			string deleteAlertMessage = DependencyService.Get<ILocalization>().GetTranslatedText("boxInfoPageDeleteAlertMessage");
			string deleteAlertYes = DependencyService.Get<ILocalization>().GetTranslatedText("yes");
			string deleteAlertNo = DependencyService.Get<ILocalization>().GetTranslatedText("no");

			string deleteAlertFailedTitle = DependencyService.Get<ILocalization>().GetTranslatedText("boxInfoPageDeleteAlertFailedTitle");
			string deleteAlertFailedMessage = DependencyService.Get<ILocalization>().GetTranslatedText("boxInfoPageDeleteAlertFailedMessage");
			string deleteAlertFailedBtnYes = DependencyService.Get<ILocalization>().GetTranslatedText("yes");

            // Like the photo flow, the answer arrives in a continuation and the UI work is sent
            // back to the main thread.
            DisplayAlert(deleteAlertTitle, deleteAlertMessage, deleteAlertYes, deleteAlertNo).ContinueWith(arg =>
			{
				if(arg.Result == true)
				{										
					Device.BeginInvokeOnMainThread(() =>
							{										
								// The box to delete is read from the app context, which replaces
								// whatever currentBox pointed to before.
								currentBox = App.context.GetCurrentBox();
								bool deleted = false;
								
								currentBox.DeleteInContext();

								if(connectivity.IsConnected)
									deleted = currentBox.Delete();
								else
								{
									// Offline, the local delete alone counts as success.
									deleted = true;
								}

								if(deleted)
								{
									Device.BeginInvokeOnMainThread(() =>
									{
										// Stack at this point: [..., list page, view page, this
										// edit page]; removing the view page and popping lands
										// back on the list.
										Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
	                     				Navigation.PopAsync();
									});
								}
								else
								{
									// The failure alert has a single button and is not awaited.
									DisplayAlert(deleteAlertFailedTitle, 
										deleteAlertFailedMessage, 
										deleteAlertFailedBtnYes);		
								}								
							});
				}                     
				else
				{
					System.Console.WriteLine("Don't want to delete");
				}                     
			});
		}

		/// <summary>
		/// Shows the saved-offline notice. The alert is not awaited, so the caller's navigation
		/// runs while it shows; it returns true on every path, and neither caller uses the value.
		/// </summary>
		bool alertOfNoInternetConnection()
		{
			string saveAlertTitleSavedWithNoInternet = DependencyService.Get<ILocalization>().GetTranslatedText("saveNewBoxPageAlertTitleSavedWithNoInternet");
			string saveAlertMessageSavedWithNoInternet = DependencyService.Get<ILocalization>().GetTranslatedText("saveNewBoxPageAlertMessageSavedWithNoInternet");
			string saveAlertBtnOk = DependencyService.Get<ILocalization>().GetTranslatedText("ok");

			DisplayAlert(saveAlertTitleSavedWithNoInternet,
						saveAlertMessageSavedWithNoInternet,
						saveAlertBtnOk).ContinueWith(arg => {
                            return true;                    
                        });

			return true;
		}

        /// <summary>
        /// Runs on each size change, such as a rotation, so the photo columns follow the new width.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            photosList.FlowColumnCount = CalculateColumnCount();
        }

        /// <summary>
        /// Works out how many 60-unit photo cells fit in the app's main page width after a fixed
        /// 56-unit reserve; with a width of 360, (360 - 56) / 60 = 5.07, cast down to 5.
        /// </summary>
        int CalculateColumnCount()
        {
            var pageWidth = Application.Current.MainPage.Width;
            double remainingSpace = pageWidth - 56; //56 is the image size(32) and the margin(12) on both sides
            return (int)(remainingSpace / 60); //image size and margin
        }

        /// <summary>
        /// Opens a full-screen QR scanner with a frame image, a back button and a torch button; a
        /// scan matching this box's id closes it.
        /// </summary>
        public void FindBoxQR(object sender, EventArgs e)
        {

            StackLayout layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(15, 15, 15, 15)
            };

            Image overlayImage = new Image
            {
                Source = "scan_frame.jpg",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 264,
                WidthRequest = 264
            };

            Grid buttons = new Grid();
            // Back button takes two thirds of the row and the torch button one third.
            buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });


            Button button = new Button
            {
                Text = "← " + DependencyService.Get<ILocalization>().GetTranslatedText("back"),
                Style = (Style)Application.Current.Resources["redButton"],
                BackgroundColor = Color.White,
                TextColor = (Color)Application.Current.Resources["red"],
                CornerRadius = 32
            };

            Button buttonTorch = new Button
            {
                Text = DependencyService.Get<ILocalization>().GetTranslatedText("torch"),
                Style = (Style)Application.Current.Resources["redButton"],
                TextColor = Color.White,
                CornerRadius = 32
            };

            buttons.Children.Add(button, 0, 0);
            buttons.Children.Add(buttonTorch, 1, 0);

            // Built running but hidden; nothing in this method makes it visible.
            ActivityIndicator activityIndicator = new ActivityIndicator
            {
                IsRunning = true,
                IsVisible = false,
                Color = Color.Red,
                WidthRequest = 100,
                HeightRequest = 100,
                Margin = new Thickness(0, -20, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            buttonTorch.Clicked += (b, c) =>
            {
                // Reads the scanPage field when clicked, by which time it holds the page made
                // below.
                scanPage.ToggleTorch();
            };

            button.Clicked += (b, c) =>
            {
                Navigation.PopAsync();
            };

            layout.Children.Add(overlayImage);
            layout.Children.Add(buttons);
            layout.Children.Add(activityIndicator);

            // Passing null for the options leaves scanning at the library defaults, with the
            // layout above drawn over the camera view.
            scanPage = new ZXingScannerPage(null, layout);

            scanPage.AutoFocus();

            NavigationPage.SetHasNavigationBar(scanPage, false);

            Navigation.PushAsync(scanPage);

            // Scan results arrive off the UI thread, so navigation and logging are sent to the
            // main thread.
            scanPage.OnScanResult += (result) => {

                    // Only an exact text match to the box id counts; scanning stops first so no
                    // further results arrive while the page is popped.
                    if (result.Text == currentBox.id)
                    {
                        scanPage.IsScanning = false;
                        scanPage.IsAnalyzing = false;
                        Device.BeginInvokeOnMainThread(() =>
                        {                            
                            Console.WriteLine("box found");
                            Navigation.PopAsync();
                        });
                    }
                    else
                        Device.BeginInvokeOnMainThread(() => { Console.WriteLine("not this one"); });
            };
        }

        /// <summary>
        /// Sends the work straight to the Android bitmap version.
        /// </summary>
        public static byte[] ResizeImage(byte[] imageData, float width, float height)
        {
            return ResizeImageAndroid(imageData, width, height);
        }

        /// <summary>
        /// Decodes the bytes into a bitmap, scales it to exactly the given size, and returns it
        /// re-encoded as a JPEG.
        /// </summary>
        public static byte[] ResizeImageAndroid(byte[] imageData, float width, float height)
        {
            // Load the bitmap
            Android.Graphics.Bitmap originalImage = Android.Graphics.BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);

            // Scales without keeping the aspect ratio and without filtering, so a 640 by 480 photo
            // becomes 64 by 64; the float sizes are cut down to whole numbers.
            Android.Graphics.Bitmap resizedImage = Android.Graphics.Bitmap.CreateScaledBitmap(originalImage, (int)width, (int)height, false);
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                // JPEG at quality 100; both bitmaps are recycled once the compressed bytes are in
                // the stream.
                resizedImage.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 100, ms);
                originalImage.Recycle();
                resizedImage.Recycle();
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Copies everything from input to output in 16 KB pieces and stops when Read returns 0;
        /// neither stream is reset or closed.
        /// </summary>
        public static void CopyStream(System.IO.Stream input, System.IO.Stream output)
        {
            byte[] buffer = new byte[16 * 1024];
            int read;
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, read);
            }
        }
    }
}
