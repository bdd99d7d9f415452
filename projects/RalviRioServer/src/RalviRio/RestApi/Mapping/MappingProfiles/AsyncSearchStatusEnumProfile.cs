/*
 * Translates the common search status enum into the REST model's status enum, each case to the
 * case of the same name, wherever AutoMapper meets that pair of types.
 */
using System;
using AutoMapper;
using RalviRio.RestApi.Models;
using AsyncSearchStatusEnum = RalviRio.Common.Search.AsyncSearchStatusEnum;

namespace RalviRio.RestApi.Mapping.MappingProfiles
{
    public sealed class AsyncSearchStatusEnumProfile : Profile
    {
        public override string ProfileName => GetType().Name;

        protected override void Configure()
        {
            Mapper.CreateMap<AsyncSearchStatusEnum, Models.AsyncSearchStatusEnum>()
                .ConvertUsing(Convert);
        }

        /// <summary>
        /// Matches by name rather than by number, so the two enums may number their values
        /// differently. Any value outside the four listed cases, such as a cast number with no
        /// member, throws InvalidOperationException instead of producing a model value.
        /// </summary>
        private Models.AsyncSearchStatusEnum Convert(AsyncSearchStatusEnum status)
        {
            switch (status)
            {
                case AsyncSearchStatusEnum.Active:
                    return Models.AsyncSearchStatusEnum.Active;

                case AsyncSearchStatusEnum.Cancelled:
                    return Models.AsyncSearchStatusEnum.Cancelled;

                case AsyncSearchStatusEnum.Failed:
                    return Models.AsyncSearchStatusEnum.Failed;

                case AsyncSearchStatusEnum.Finished:
                    return Models.AsyncSearchStatusEnum.Finished;
            }

            throw new InvalidOperationException();
        }
    }
}
