/*
 * Turns a user-info JSON body into GetUserInfoResponse. ParseJson deserializes the body into the
 * nested GetWeixinUserInfoResponse, whose JsonProperty names read the keys expire, locked, used,
 * name and head. The ToResponse extension then copies those five values onto the outer type, which
 * serializes under its own property names.
 */
using Newtonsoft.Json;
using System;

#nullable enable

namespace Caltavio.VidSeg.Client.Native.Controller.Response
{
    public static class GetUserInfoResponseExtension
    {
        /// <summary>
        /// Copies the fields one to one. A field added to the inner class is ignored unless it is
        /// also added here.
        /// </summary>
        public static GetUserInfoResponse ToResponse(this GetUserInfoResponse.GetWeixinUserInfoResponse resp)
        {
            return new GetUserInfoResponse
            {
                ExpireDate = resp.ExpireDate,
                IsLocked = resp.IsLocked,
                AlgoNumber = resp.AlgoNumber,
                NickName = resp.NickName,
                HeadImgUrl = resp.HeadImgUrl,
            };
        }
    }

    public class GetUserInfoResponse
    {
        public DateTime ExpireDate { get; set; }

        public bool IsLocked { get; set; }

        public int AlgoNumber { get; set; }

        public string? NickName { get; set; }

        public string? HeadImgUrl { get; set; }

        /// <summary>
        /// Two steps. Deserialize with the short JSON keys, then map the result to the outer shape.
        /// </summary>
        public static GetUserInfoResponse ParseJson(string jsonStr) =>
            JsonConvert.DeserializeObject<GetWeixinUserInfoResponse>(jsonStr).ToResponse();

        public class GetWeixinUserInfoResponse
        {
            [JsonProperty("expire")]
            public DateTime ExpireDate { get; set; }

            [JsonProperty("locked")]
            public bool IsLocked { get; set; }

            /// <summary>
            /// The "used" key fills AlgoNumber.
            /// </summary>
            [JsonProperty("used")]
            public int AlgoNumber { get; set; }

            [JsonProperty("name")]
            public string? NickName { get; set; }

            [JsonProperty("head")]
            public string? HeadImgUrl { get; set; }
        }
    }
}
