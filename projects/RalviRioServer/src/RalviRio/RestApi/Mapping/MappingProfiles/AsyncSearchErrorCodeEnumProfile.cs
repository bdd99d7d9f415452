/*
 * Converts the common search error code into the REST model's error code enum by name.
 */
using System;
using AutoMapper;
using RalviRio.Common.Search;
using AsyncSearchErrorCodeEnum = RalviRio.RestApi.Models.AsyncSearchErrorCodeEnum;

namespace RalviRio.RestApi.Mapping.MappingProfiles
{
    public sealed class AsyncSearchErrorCodeEnumProfile : Profile
    {
        public override string ProfileName => GetType().Name;

        protected override void Configure()
        {
            Mapper.CreateMap<AsyncSearchErrorCode, AsyncSearchErrorCodeEnum>()
                .ConvertUsing(Convert);
        }

        /// <summary>
        /// Generic is the one renamed case and becomes Unspecified, while None and AccessDenied
        /// keep their names. Any other value throws InvalidOperationException rather than mapping
        /// silently.
        /// </summary>
        private AsyncSearchErrorCodeEnum Convert(AsyncSearchErrorCode code)
        {
            switch (code)
            {
                case AsyncSearchErrorCode.Generic:
                    return AsyncSearchErrorCodeEnum.Unspecified;

                case AsyncSearchErrorCode.AccessDenied:
                    return AsyncSearchErrorCodeEnum.AccessDenied;

                case AsyncSearchErrorCode.None:
                    return AsyncSearchErrorCodeEnum.None;
            }

            throw new InvalidOperationException();
        }
    }
}
