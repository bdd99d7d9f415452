/*
 * Maps folder tree nodes to REST Folder models and recurses into child folders only when a node
 * both has children and has them available. Each folder's full name is prefixed with an optional
 * base path read from the mapping context. The caller must place that path in the mapping options'
 * Items under JsonConfig.ContextKeys.BasePath before mapping; without it, the full name is used
 * unchanged.
 */
using AutoMapper;
using RalviRio.Common.Types;
using System;
using Models = RalviRio.RestApi.Models;

/// <summary>
/// Folder Detail Information Mapper
/// </summary>
internal sealed class FolderProfile : Profile
{
    /// <see cref="Profile" />
    public override string ProfileName => "FolderProfile";
    /// <summary>
    /// Configure new model by factory.
    /// </summary>
    protected override void Configure()
    {
        // ChildFolders is mapped only when both flags are true; otherwise that member is skipped.
        Func<FolderTreeNode, bool> hasChildFolders = ft => ft.HasChildFolders && ft.ChildFoldersAvailable;

        Mapper.CreateMap<FolderTreeNode, Models.Folder>()
            .ForMember(m => m.ChildFolders, map => map.Condition(hasChildFolders))
            .ForMember(m => m.ChildFolders, map => map.MapFrom(m => m.ChildFolders))
            .ForMember(m => m.FullPath, map => map.ResolveUsing<FolderPathResolver>().FromMember(m => m.FullName))
			.ForMember(m => m.HasChildren, map => map.MapFrom(m => m.HasChildFolders))
            .ForMember(m => m.Name, map => map.MapFrom(m => m.Name));
    }

    public class FolderPathResolver : IValueResolver 
    {
        /// <summary>
        /// For example, base path "root" and FullName "Inbox/Sub" give "root/Inbox/Sub". With no
        /// base path or an empty one the result is "Inbox/Sub". A null FullName with base "root"
        /// gives "root/".
        /// </summary>
        public ResolutionResult Resolve(ResolutionResult source)
        {
            // Only null or string sources are accepted; any other type means the resolver was
            // attached to the wrong member.
            if (source.Value != null && !(source.Value is string))
            {
                throw new AutoMapperMappingException("source is of the wrong type");
            }

            // Checking the key first avoids a missing-key exception. A non-string value stored
            // under the key would still fail the cast.
            var basePath = (source.Context.Options.Items.ContainsKey(JsonConfig.ContextKeys.BasePath))
                ? (string)source.Context.Options.Items[JsonConfig.ContextKeys.BasePath]
                : "";

            basePath = String.IsNullOrEmpty(basePath) ? "" : basePath + "/";

            string fullPath = basePath + source.Value?.ToString();
            return source.New(fullPath, typeof(string));
        }
    }
}
