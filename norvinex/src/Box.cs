/*
 * Box is an Elasticsearch document in the boxes index, with JsonIgnore properties that are
 * computed only for display. Its methods either call the index through Constants.client or mirror
 * changes in the App.context list of the user's own boxes. Save and Update both remove the box
 * from the context's pending-save list, but only when the index call succeeds. Exists and
 * ExistsInContext also make the matching box current as a side effect.
 */
using System;
using Nest;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using System.Linq;

namespace norvinex
{
	[ElasticsearchType(RelationName = "boxes")]
	public class Box
	{
		/// <summary>
		/// Keyword mapping lets the Term queries on "id" in GetOwner and Exists match the whole
		/// value exactly.
		/// </summary>
		[Keyword]
		public string id { get; set; }

		[Nested]
		public User owner { get; set; }

		public string name { get; set; }


		public string thumbnailSource { get; set; }

		public string location { get; set; }

		public string content { get; set; }

		/// <summary>
		/// Must be in the exact form yyyyMMddHHmmssffff, or displayDate throws when it parses this
		/// value.
		/// </summary>
		public string lastUpdate { get; set; }


		[Nested]
		public ObservableCollection<BoxImage> images { get; set; }


		public bool isActive { get; set; }

		public bool isSaved { get; set; }

		public enum BoxType
		{
			Storage,
			Food
		}

		public BoxType typeOfBox { get; set; }

		public DateTime expirationDate { get; set; }

		[JsonIgnore]
		public bool displayYellowClock {
			get {
				// Yellow is true only when expiry is exactly tomorrow, and red covers today and
				// earlier, so the two never hold at once; a box expiring today shows red only.
				return expirationDate.Date == DateTime.Today.AddDays (1);
			}
		}

		[JsonIgnore]
		public bool displayRedClock {
			get {
				return expirationDate.Date <= DateTime.Today;
			}
		}

		[JsonIgnore]
		public bool displayExpirationDate {
			get {
				// True for every type other than Storage, which here means Food.
				return typeOfBox != BoxType.Storage;
			}
		}

		[JsonIgnore]
		public string formattedExpirationDate {
			get {
				// The MMM month abbreviation comes from the current culture, so the text differs
				// between device languages.
				return expirationDate.ToString ("dd. MMM yyyy");
			}
		}

		[JsonIgnore]
		public string displayDate {
			get {
				return DateTime.ParseExact(lastUpdate, "yyyyMMddHHmmssffff", System.Globalization.CultureInfo.InvariantCulture).ToString("dd MMMM yyyy, HH:mm");
			}
		}

		public void SetToCurrent()
		{
			App.context.SetCurrentBox (this);
		}

		[JsonIgnore]
		public Xamarin.Forms.ImageSource thumbnailSourceXamarin {
			get {
				if (string.IsNullOrEmpty (this.thumbnailSource))
					return null;

				// Each read builds a new ImageSource, and the Base64 decode runs when the stream
				// factory is invoked; an invalid string throws at that point.
				return Xamarin.Forms.ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String (this.thumbnailSource)));
			}
		}

		public bool BelongsToCurrentUser()
		{
			// Throws if owner or the current user is null; IsAccessible below makes the same
			// comparison.
			return App.context.GetCurrentUser ().id == this.owner.id;
		}

		public bool IsAccessible()
		{
			return App.context.GetCurrentUser ().id == this.owner.id;
		}

		public User GetOwner()
		{
			User response = new User();

			// Returns an empty User when the response is invalid or has no hits; with several hits
			// the last one wins, and it also overwrites this.owner.
			var searchResponse = Constants.client.Search <Box>(s => s
			                                                   .Index(Constants.boxesIndex)
			                                                   .From(0).Size(10)
			                                                   .Query(q => q
			       .Bool(x => x
			             .Must(
			                 y => y.Term(o => o.Field("id").Value(this.id)
			                        )))));
			if (searchResponse.IsValid)
			{
				foreach (var item in searchResponse.Hits)
				{
					this.owner = response = item.Source.owner;
				}
			}

			return response;
		}

		public bool Delete()
		{
			var deleteResponse = Constants.client.Delete (new DeleteRequest (Constants.boxesIndex, this.id));
			return deleteResponse.IsValid;
		}

		public bool Save()
		{
			// OpType Create makes the call fail when a document with this id already exists, so
			// Save returns false instead of overwriting; Refresh.True makes the document
			// searchable at once.
			var indexResponse = Constants.client.Index (this, p => p
			                                            .OpType(Elasticsearch.Net.OpType.Create)
			                                            .Index(Constants.boxesIndex)
			                                            .Id (this.id)
			                                            .Refresh (Elasticsearch.Net.Refresh.True));

			if (indexResponse.IsValid) {
				App.context.removeFromBoxesToSave (this);
				return true;
			}
			return false;
		}

		public bool Update()
		{
			// Sends only these fields as a partial document, so owner, typeOfBox and isSaved stay
			// as they are in the index.
			var updateResponse = Constants.client.Update <Box, object>(new DocumentPath<Box>(this.id), descriptor => descriptor
			                                                  .Index(Constants.boxesIndex)
			                                                           .Doc(new {
				name = this.name,
				expirationDate = this.expirationDate,
				content = this.content,
				lastUpdate = this.lastUpdate,
				location = this.location,
				thumbnailSource = this.thumbnailSource,
				isActive = this.isActive,
				images = this.images
			})
			                                                  );
			if (updateResponse.IsValid) {
				App.context.removeFromBoxesToSave (this);
				return true;
			}
			return false;
		}

		public bool Exists()
		{
			var searchResponse = Constants.client.Search<Box>(s => s
			                                                  .Index(Constants.boxesIndex)
			                                                  .From(0).Size(10)
			                                                  .Query(q => q
			       .Bool(x => x
			             .Must(
			                 y => y.Term(o => o.Field("id").Value(this.id)
			                        )))));
			// Returns true only for an active hit, and the indexed copy from the hit, not this
			// instance, becomes current.
			if (searchResponse.Hits.Any())
			{
				foreach (var item in searchResponse.Hits)
				{
					if (item.Source.isActive)
					{
						item.Source.SetToCurrent ();
						return true;
					}
				}
			}
			return false;
		}

		public bool ExistsInContext()
		{
			// search list with boxes
			Box box = null;
			ObservableCollection<Box> allOwnBoxes = App.context.GetAllOwnBoxes ();

			// FirstOrDefault would also give null on an empty list; either way box stays null and
			// false is returned.
			if (allOwnBoxes.Count > 0)
				box = allOwnBoxes.FirstOrDefault (x => x.id == id);

			if (box != null) {
				box.SetToCurrent ();
				return true;
			}
			return false;
		}

		public bool SaveInContext()
		{
			// Only boxes owned by the current user are added; for any other owner the context is
			// left unchanged.
			if(App.context.GetCurrentUser().id.Equals(this.owner.id))
			{
				App.context.AddOwnBox(this);
				return true;
			}
			return false;
		}

		public bool UpdateInContext()
		{
			if(App.context.GetCurrentUser().id.Equals(this.owner.id))
			{
				App.context.UpdateOwnBox(this);
				return true;
			}
			return false;
		}

		public void DeleteInContext()
		{
			App.context.RemoveOwnBox (this);
		}
	}
}
