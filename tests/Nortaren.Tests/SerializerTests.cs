/*
 * Sends a service request and a mixed response through SerializerHelper.Serializer and back, and
 * checks that each value returns as the exact type a caller casts it to. RoundTrip writes to a
 * memory stream, rewinds it and reads the object back. The test then unboxes or casts each
 * parameter and result entry to a concrete type, so a value that came back as a different type
 * fails with an invalid cast rather than a plain inequality.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Nortaren.Mobile.Core.SAL;
using QuaroLin.CMS.Nortaren.MobileService.V2.Classes;
using Xunit;
using Zenbedex.ZenbedexOperations.Entities;

namespace Nortaren.Tests
{
    public class SerializerTests
    {
        private static object RoundTrip(object data)
        {
            var stream = new MemoryStream();
            SerializerHelper.Serializer.Serialize(data, stream);
            // Serialize leaves the stream at its end. Without rewinding, Deserialize would start
            // reading there.
            stream.Position = 0;
            return SerializerHelper.Serializer.Deserialize(stream);
        }

        [Fact]
        public void ServiceRequestAndResponseComeBackWithTheTypesCallersCastTo()
        {
            var deviceId = Guid.NewGuid();
            var request = new ServiceRequest
            {
                AppContext = new QuaroLin.CMS.Nortaren.MobileService.V2.Classes.AppContext
                {
                    AppInternalName = "nortaren", AppVersion = 2.1, DeviceId = deviceId, Platform = "Android", UserId = Guid.Empty, Language = "ru"
                },
                Operation = "GetCompatibilities"
            };
            request.Parameters["ParticipantsIds"] = new List<long> { 3, 4 };
            // A null stored under a key must come back as a present key with a null value, not as
            // a missing key.
            request.Parameters["LastUpdate"] = (DateTime?) null;

            var sentRequest = (ServiceRequest) RoundTrip(request);

            Assert.Equal("GetCompatibilities", sentRequest.Operation);
            Assert.Equal(deviceId, sentRequest.AppContext.DeviceId);
            Assert.Equal(2.1, sentRequest.AppContext.AppVersion);
            Assert.Equal("ru", sentRequest.AppContext.Language);
            Assert.Equal(new List<long> { 3, 4 }, (List<long>) sentRequest.Parameters["ParticipantsIds"]);
            Assert.True(sentRequest.Parameters.ContainsKey("LastUpdate"));
            Assert.Null(sentRequest.Parameters["LastUpdate"]);

            var start = new DateTime(2024, 5, 6, 9, 30, 0, DateTimeKind.Utc);
            var userId = Guid.NewGuid();
            var response = new ServiceResponse { Operation = "Mixed", Success = true };
            response.Result["IsAuthenticated"] = true;
            response.Result["UserId"] = userId;
            // The int 7 and the long 12 are kept apart on purpose. Unboxing a boxed int as long
            // throws, so each must keep its own type.
            response.Result["VotesCount"] = 7;
            response.Result["Id"] = 12L;
            response.Result["Compatibilities"] = new List<double> { 0.25 };
            response.Result["VotesCounts"] = new Dictionary<long, int> { { 5L, 2 } };
            // This nested entry mixes a nullable UTC DateTime, a byte array and a non-ASCII string
            // inside an inner dictionary.
            response.Result["Modified"] = new List<Dictionary<string, object>>
            {
                new Dictionary<string, object> { { "Id", 1L }, { "Changed", (DateTime?) start }, { "Photo", new byte[] { 1, 2 } }, { "Extra", new Dictionary<string, object> { { "Note", "текст" } } } }
            };
            // A list of a domain type must come back as List<Appointment>, not as a generic
            // structure.
            response.Result["Appointments"] = new List<Appointment> { new Appointment { Id = 9, StartDateTime = start, Duration = 30, Status = "Accepted" } };
            response.Result["Error"] = null;

            var received = (ServiceResponse) RoundTrip(response);
            var result = received.Result;

            Assert.True(received.Success);
            Assert.True((bool) result["IsAuthenticated"]);
            Assert.Equal(userId, (Guid) result["UserId"]);
            Assert.Equal(7, (int) result["VotesCount"]);
            Assert.Equal(12L, (long) result["Id"]);
            Assert.Equal(0.25, ((List<double>) result["Compatibilities"])[0]);
            Assert.Equal(2, ((Dictionary<long, int>) result["VotesCounts"])[5L]);
            var modified = ((List<Dictionary<string, object>>) result["Modified"])[0];
            Assert.Equal(1L, (long) modified["Id"]);
            // DateTime equality compares only ticks, so the UTC kind is checked separately before
            // the value.
            Assert.Equal(DateTimeKind.Utc, ((DateTime?) modified["Changed"]).Value.Kind);
            Assert.Equal(start, (DateTime) modified["Changed"]);
            Assert.Equal(new byte[] { 1, 2 }, (byte[]) modified["Photo"]);
            Assert.Equal("текст", (string) ((Dictionary<string, object>) modified["Extra"])["Note"]);
            var appointment = ((List<Appointment>) result["Appointments"])[0];
            Assert.Equal(9L, appointment.Id);
            Assert.Equal(start, appointment.StartDateTime);
            Assert.Equal("Accepted", appointment.Status);
            Assert.Null(result["Error"]);
        }
    }
}
