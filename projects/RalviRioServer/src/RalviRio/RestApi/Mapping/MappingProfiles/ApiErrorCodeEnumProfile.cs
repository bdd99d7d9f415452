/*
 * Maps the common API error code to the REST model's error code by a plain cast, so the underlying
 * number carries over unchanged; for example, value 2 stays 2.
 */
using AutoMapper;
using ApiErrorCode = RalviRio.Common.Interfaces.ApiErrorCode;
using ApiErrorCodeEnum = RalviRio.RestApi.Models.ApiErrorCodeEnum;

namespace RalviRio.RestApi.Mapping.MappingProfiles
{
    public sealed class ApiErrorCodeEnumProfile : Profile
    {
        public override string ProfileName => GetType().Name;

        protected override void Configure()
        {
            Mapper.CreateMap<ApiErrorCode, ApiErrorCodeEnum>()
                .ConvertUsing(a => (ApiErrorCodeEnum)a);
        }
    }
}
