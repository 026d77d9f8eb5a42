using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;

namespace Migration
{
    internal class RuleEvaluator : IIdentityResolver
    {
        private readonly IServiceProvider serviceProvider;
        private readonly IValueConverter converter;

        public RuleEvaluator(IServiceProvider serviceProvider, IValueConverter converter)
        {
            this.serviceProvider = serviceProvider;
            this.converter = converter;
        }

        public Runbook ResolveIdentity(IRunbookContext context)
        {
            var runbook = new Runbook();
            WindowHolder.Invoke(runbook, InstanceHolder39.Invoke(context));
            var phases = serviceProvider.GetServices<IRunbookPhase>();
            QueueSentinel.Invoke(runbook, (from x in phases
                                           where x.PhaseType != DomainJoinTarget.Invalid
                                           orderby x.PhaseType
                                           select x).ToList());
            StaticHolder46.Invoke(runbook, StaticHolder03.Invoke(context));
            StaticHolder85.Invoke(runbook, MetricHolder.Invoke(context));
            ScopeHolder.Invoke(runbook, ScopeSource.Invoke(context));
            StaticHolder73.Invoke(runbook, LimitHolder.Invoke(context));
            FlagHolder.Invoke(runbook, StaticHolder32.Invoke(context));
            StaticHolder66.Invoke(runbook, PathHolder.Invoke(context));
            SerializerSentinel.Invoke(runbook, EntrySource.Invoke(context));
            MixedHolder14.Invoke(runbook, RunbookStatus.NotStarted);
            InstanceHolder29.Invoke(runbook, BatchTag.Invoke(context));
            DeserializerSentinel.Invoke(runbook, StaticHolder71.Invoke(context));
            ProviderSentinel.Invoke(runbook, LockTag.Invoke(context));
            NoteHolder.Invoke(runbook, NoteSource.Invoke(context));
            InstanceHolder16.Invoke(runbook, InstanceSource.Invoke(context));
            ProxyTag.Invoke(runbook, StaticHolder72.Invoke(context));
            StaticHolder40.Invoke(runbook, StaticHolder83.Invoke(context));

            DomainJoinTarget? target = default;
            NullableValueReset.Reset(ref target);
            var logging = converter.CreateAgent(runbook, target, LabelText.Label);

            foreach (var phase in MixedHolder15.Invoke(runbook))
            {
                var _ = phase.CanRun(context, logging);
            }
            return runbook;
        }

        public bool IsAuthorized(Runbook runbook, IRunbookContext context)
        {
            var hasChanged = false;
            WindowHolder.Invoke(runbook, InstanceHolder39.Invoke(context));

            if (Monitor2.Invoke(runbook) == RunbookStatus.Complete) return false;

            NoteHolder.Invoke(runbook, NoteSource.Invoke(context));
            ProviderSentinel.Invoke(runbook, LockTag.Invoke(context));
            ProxyTag.Invoke(runbook, StaticHolder72.Invoke(context));
            InstanceHolder29.Invoke(runbook, BatchTag.Invoke(context));
            DeserializerSentinel.Invoke(runbook, StaticHolder71.Invoke(context));
            var fresh = ResolveIdentity(context);
            var current = new List<IRunbookPhase>();

            DomainJoinTarget? target = default;
            NullableValueReset.Reset(ref target);
            var logging = converter.CreateAgent(runbook, target, LabelText.Label);

            foreach (var phase in MixedHolder15.Invoke(fresh))
            {
                var existing = MixedHolder15.Invoke(runbook).FirstOrDefault(x => TypeEqualityComparer.IsEqual(x.GetType(), phase.GetType()));
                if (existing == null)
                {
                    hasChanged = true;
                    current.Add(phase);
                }
                else
                {
                    hasChanged |= existing.CanRun(context, logging);
                    current.Add(existing);
                }
            }
            QueueSentinel.Invoke(runbook, current);

            return hasChanged;
        }
    }
}
