using Xunit;

// The WorkgroupShare tests share the static WgsProviderSourceFactory and Mono's registry with others: run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
