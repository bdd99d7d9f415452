/*
 * Implements IArchiveQuery by passing archive listing straight to the injected
 * IRestArchiveService, with no filtering or caching of its own.
 */
using System.Collections.Generic;

using RalviRio.RestApi.Models;

internal sealed class ArchiveService2 : IArchiveQuery
{
	private readonly IRestArchiveService repository;

	public ArchiveService2(IRestArchiveService archiveRepository)
	{
		repository = archiveRepository;
	}

	public IEnumerable<ArchiveInfo> GetArchives()
	{
		return repository.GetArchives();
	}
}
