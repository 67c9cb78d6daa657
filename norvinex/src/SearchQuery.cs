/*
 * Searches the boxes index once per term and collects the matching boxes into one list for
 * display.
 */
namespace norvinex
{
    using Nest;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    public class SearchQuery
    {
        public List<string> terms { get; set; }

        public ObservableCollection<Box> Search()
        {
            ObservableCollection<Box> boxes = new ObservableCollection<Box>();
            // Results are appended term by term without removing duplicates, so a box matching two
            // terms appears twice.
            foreach (string term in terms)
            {
                // Each term is lowercased and given a trailing '*', so 'Milk' matches values
                // starting with 'milk' in name, owner name (a nested object), location or content;
                // any one match suffices, hits are ranked by score and at most ten are kept per
                // term.
                ISearchResponse<Box> results = Constants.client.Search<Box>
                    (s => s
                    .Index(Constants.boxesIndex)
                    .From(0)
                    .Size(10)
                    .Query(q => q
                    .Bool(b => b
                        .Should(
                        wd => wd.Wildcard(c => c.Field(p => p.name).Value(term.ToLower() + '*')),
                        nobn => nobn.Nested(nq => nq
                            .InnerHits(i => i
                                .Explain()
                            )
                            .Path(p => p.owner)
                            .Query(iq => iq.Wildcard(c => c.Field(p => p.owner.name).Value(term.ToLower() + '*')))
                            ), //Search in owner as nested item
                        nlq => nlq.Wildcard(c => c.Field(p => p.location).Value(term.ToLower() + '*')),
                        ncq => ncq.Wildcard(c => c.Field(p => p.content).Value(term.ToLower() + '*'))
                        ))) //Search in boxes
                    .Sort(sort => sort.Descending(SortSpecialField.Score)) //Sort by ranking
                    );
                // A failed request is skipped silently and the remaining terms still run.
                if (results.IsValid)
                {
                    foreach (IHit<Box> hit in results.Hits)
                    {
                        boxes.Add(hit.Source);
                    }
                }
            }
            return boxes;
        }
    }
}
