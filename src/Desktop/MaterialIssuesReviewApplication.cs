/*
 * Sets up a one-by-one parts-usage review for material issues, with its own review and delete
 * services, scan-each turned off and an empty action list.
 */
using System.Collections.Generic;

namespace Evtetro.WMS.Desktop
{
	public class MaterialIssuesReviewApplication : PartsUsageReviewApplication
	{
        public MaterialIssuesReviewApplication() : base("Material Issues Review", "MaterialIssuesReview", ApplicationMode.OneByOne)
        {
            _service = new Services.ReviewItemsService.ReviewItemService();
            _deleteService = new Services.DeleteService();
            ShowsScanEach = false;
            Actions = new List<FieldAction>();
        }
	}
}
