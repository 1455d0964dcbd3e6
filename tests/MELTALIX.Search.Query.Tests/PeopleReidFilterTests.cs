/*
 * Checks that the re-identification people filter refuses each unusable reference in SetOptions,
 * and only applies once a reference with stored features is set. The shared database fixture
 * supplies the root folder and the object ids A1, A3 and B1 used as references.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MELTALIX.Search.QueryMessage;
using MELTALIX.Search.WPF.Models;
using Xunit;

namespace MELTALIX.Search.Query.Tests
{
    public class PeopleReidFilterTests : IClassFixture<DeepSearchFixture>
    {
        private readonly DeepSearchFixture _db;

        public PeopleReidFilterTests(DeepSearchFixture db)
        {
            _db = db;
        }

        private static SearchCriteriaModel Reid(string cameraId, string objectId)
        {
            return new SearchCriteriaModel { IsReidSearch = true, ReidSearchCriteria = new ReidSearchCriteriaModel { CameraID = cameraId, ObjectID = objectId } };
        }

        [Fact]
        public void SetOptions_FailsWithoutAReferenceWithFeatures_AndThenTheFilterDoesNotApply()
        {
            var filter = new PeopleReidFilter(new DBQueryRequestHandler { DatabaseFolder = _db.Root });
            Assert.False(filter.SetOptions(new SearchCriteriaModel()));                       // not a re-identification search
            Assert.False(filter.SetOptions(Reid("cam-a", "abc")));                           // object id is no number
            Assert.False(filter.SetOptions(Reid("cam-a", _db.A3.ToString())));               // reference has no features
            Assert.False(filter.SetOptions(Reid("cam-x", _db.A1.ToString())));               // no database
            // After only failed SetOptions calls, ApplyFilter returns false even for a row holding
            // a known oid, so a failed setup leaves the filter inactive.
            Assert.False(filter.ApplyFilter(new List<Dictionary<string, object>> { new Dictionary<string, object> { { "oid", _db.B1 } } }, out _));

            Assert.True(filter.SetOptions(Reid("cam-b", _db.B1.ToString())));
            // With a valid reference, an empty row list still counts as success and yields an
            // empty result.
            Assert.True(filter.ApplyFilter(new List<Dictionary<string, object>>(), out var none));
            Assert.Empty(none);
        }
    }
}
