/*
 * Maps a REST model message identifier to the common one by passing Gid and Mid, in that order, to
 * its constructor.
 */
using AutoMapper;
using CommonTypes = RalviRio.Common.Types;
using Models = RalviRio.RestApi.Models;

namespace RalviRio.RestApi.Mapping.MappingProfiles
{
    public sealed class MessageIdentifierProfile : Profile
    {
        public override string ProfileName
        {
            get { return this.GetType().Name; }
        }

        protected override void Configure()
        {
            // AutoMapper still copies same-named members after this constructor call.
            Mapper.CreateMap<Models.MessageIdentifier, CommonTypes.MessageIdentifier>()
                .ConstructUsing(d => new CommonTypes.MessageIdentifier(d.Gid, d.Mid));
        }
    }
}
