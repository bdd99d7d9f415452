/*
 * Maps a folder tree node to the outward folder model. Child folders are copied only when the node
 * has children and they are available, and FullPath and Name pass through ValueResolver, which
 * prefixes them with a value from the mapping options.
 */
using AutoMapper;
using RalviRio.Common.Types;
using RalviRio.RestApi.Models;

namespace RalviRio.RestApi.Mapping.MappingProfiles
{
	public sealed class FolderProfile : Profile
	{
		public sealed class ValueResolver : IValueResolver
		{
			public ResolutionResult Resolve(ResolutionResult source)
			{
				// Only a string or null is accepted; any other member value aborts the mapping
				// with AutoMapperMappingException.
				if (source.Value != null && !(source.Value is string)) {
					throw new AutoMapperMappingException(az.ctz.Get(323796));
				}
				// The prefix comes from the options items under the gy.cnb.cnk.adpe key, or
				// otherwise from the fallback text. A non-empty prefix gets az.ctz.Get(7373)
				// appended, so prefix P and name Inbox give P, then that text, then Inbox.
				string text = (source.Context.Options.Items.ContainsKey(gy.cnb.cnk.adpe) ? ((string)source.Context.Options.Items[gy.cnb.cnk.adpe]) : az.ctz.Get(2790));
				text = ((!string.IsNullOrEmpty(text)) ? (text + az.ctz.Get(7373)) : az.ctz.Get(2790));
				// A null source value concatenates as nothing, which leaves just the prefix.
				string text2 = text + source.Value;
				return source.New(text2, typeof(string));
			}
		}

		public override string ProfileName => az.ctz.Get(308525);

		protected override void Configure()
		{
			Mapper.CreateMap<FolderTreeNode, Folder>().ForMember((Folder c) => c.ChildFolders, delegate(IMemberConfigurationExpression<FolderTreeNode> c) {
				c.Condition((FolderTreeNode s) => s.HasChildFolders && s.ChildFoldersAvailable);
			}).ForMember((Folder c) => c.ChildFolders, delegate(IMemberConfigurationExpression<FolderTreeNode> c) {
				c.Condition((FolderTreeNode s) => s.HasChildFolders && s.ChildFoldersAvailable);
				c.ResolveUsing((FolderTreeNode s) => s.ChildFolders.Values);
			})
				.ForMember((Folder c) => c.FullPath, delegate(IMemberConfigurationExpression<FolderTreeNode> c) {
					c.ResolveUsing<ValueResolver>().FromMember(th => th.FullPath);
				})
				.ForMember((Folder c) => c.HasChildren, delegate(IMemberConfigurationExpression<FolderTreeNode> c) {
					c.MapFrom((FolderTreeNode s) => s.HasChildFolders);
				})
				.ForMember((Folder c) => c.Name, delegate(IMemberConfigurationExpression<FolderTreeNode> c) {
					c.ResolveUsing<ValueResolver>().FromMember(th => th.Name);
				});
		}
	}
}
