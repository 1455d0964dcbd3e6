/*
 * Answers a capability request (VCACapsRequestData JSON, {CameraIds}) with VCACapsResponseData
 * JSON, {Results:[{CameraId, Capability}]}, each capability from the getter set by the owner.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using MELTALIX.Search.QueryMessage;

namespace MELTALIX.Search.Query
{
    /// <summary>
    /// VCACapsRequestHandler
    /// </summary>
    public class VCACapsRequestHandler
    {
        /// <summary>
        /// Call back function, given the JSON of the response.
        /// </summary>
        public Action<string> FireResultCallback { get; set; }

        /// <summary>
        /// Set the function that gives the capability of a camera id.
        /// </summary>
        public void SetVCACapabilityGetter(Func<string, int> getter)
        {
            _getter = getter;
        }

        /// <summary>
        /// Handle capability request message; an invalid request gets no answer.
        /// </summary>
        /// <param name="requestJson">Json string of VCACapsRequestData</param>
        /// <returns>true when the request was answered.</returns>
        public bool HandleVCACapsRequestMessage(string requestJson)
        {
            VCACapsRequestData request;
            try
            {
                request = JsonConvert.DeserializeObject<VCACapsRequestData>(requestJson);
            }
            catch (Exception)
            {
                return false;
            }
            if (request?.CameraIds == null)
            {
                return false;
            }

            var response = new VCACapsResponseData();
            foreach (var cameraId in request.CameraIds)
            {
                response.Results.Add(new Dictionary<string, object>
                {
                    { "CameraId", cameraId },
                    { "Capability", _getter(cameraId) }
                });
            }
            FireResultCallback?.Invoke(JsonConvert.SerializeObject(response));
            return true;
        }

        private Func<string, int> _getter;
    }
}
