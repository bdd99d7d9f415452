/*
 * Converts the common user sign-in setting to the REST model's authentication mode, where
 * DirectoryServices becomes the singular DirectoryService.
 */
using System;
using AutoMapper;
using RalviRio.RestApi.Models;
using UserAuth = RalviRio.Common.Types.UserAuth;

namespace RalviRio.RestApi.Mapping.MappingProfiles
{
    public sealed class AuthenticationModeProfile : Profile
    {
        public override string ProfileName
        {
            get { return GetType().Name; }
        }

        protected override void Configure()
        {
            Mapper.CreateMap<UserAuth, AuthenticationMode>()
                .ConvertUsing(a =>
                {
                    // Only Integrated and DirectoryServices have a model counterpart. Any other
                    // UserAuth value throws ArgumentOutOfRangeException, so a new sign-in kind
                    // needs a case here before it can be mapped.
                    switch (a)
                    {
                        case UserAuth.Integrated:
                            return AuthenticationMode.Integrated;

                        case UserAuth.DirectoryServices:
                            return AuthenticationMode.DirectoryService;
                    }

                    throw new ArgumentOutOfRangeException();
                });
        }
    }
}
