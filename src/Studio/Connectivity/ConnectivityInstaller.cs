/*
 * Registers the physics loading pipeline with a Zenject container, all as singletons: the reader
 * queue, both databases, file-level and per-item readers and writers, and factories for every item
 * and file type. Item readers and writers are bound as several implementations of one contract, so
 * they can be resolved together. The default settings, backed by LocalFileSystem, are bound only
 * when no settings binding exists yet.
 */
using Studio.Common.IO;
using UnityEngine;
using Zenject;

namespace Studio.Connectivity
{
    public class ConnectivityInstaller : Installer<ConnectivityInstaller>
    {
        public override void InstallBindings()
        {
            Container.Bind<PhysicsFileReaderQueue>().AsSingle();
            Container.Bind<ConnectivityDatabase>().AsSingle();
            Container.Bind<ColliderDatabase>().AsSingle();

            BindReaders();
            BindWriters();
            BindFactories();
            // Checking first lets an earlier installer supply its own IPhysicsDatabaseSettings and
            // file system without a duplicate binding.
            if (!Container.HasBinding<IPhysicsDatabaseSettings>())
            {
                Container.BindInterfacesTo<PhysicsDatabaseSettings>().AsSingle()
                    .WithArguments(new LocalFileSystem());
            }
        }

        private void BindReaders()
        {
            Container.Bind<PhysicsFileReader>().AsSingle();
            Container.Bind<PhysicsFileReaderMap>().AsSingle();
            // BindInterfacesAndSelfTo registers both file readers under IPhysicsFileReader as well
            // as under their own types.
            Container.BindInterfacesAndSelfTo<ConnectivityFileReader>().AsSingle();
            Container.BindInterfacesAndSelfTo<ColliderFileReader>().AsSingle();

            Container.Bind<ConnectivityReaderMap>().AsSingle();
            // Eight types are bound to one contract, so resolving List<ConnectivityReader> yields
            // one singleton of each.
            Container.Bind<ConnectivityReader>().To(typeof(AxleReader), typeof(BallReader), typeof(FixedReader),
                typeof(HingeReader), typeof(HoleReader), typeof(RailReader), typeof(SliderReader),
                typeof(StudReader)).AsSingle();

            Container.Bind<ColliderReaderMap>().AsSingle();
            Container.Bind<ColliderBaseReader>().To<ColliderBoxReader>().AsSingle();
        }

        private void BindWriters()
        {
            Container.Bind<PhysicsFileWriter>().AsSingle();
            Container.Bind<PhysicsWriterMap>().AsSingle();
            Container.Bind<IPhysicsWriter>().To(typeof(AxleBaseWriter), typeof(BallBaseWriter),
                typeof(FixedBaseWriter), typeof(HingeBaseWriter), typeof(HoleBaseWriter), typeof(RailBaseWriter),
                typeof(SliderBaseWriter), typeof(StudBaseWriter), typeof(ColliderBoxWriter)).AsSingle();
            // The file writers also implement IPhysicsWriter, so they join the same IPhysicsWriter
            // set as the nine item writers.
            Container.BindInterfacesAndSelfTo<ConnectivityFileWriter>().AsSingle();
            Container.BindInterfacesAndSelfTo<ColliderFileWriter>().AsSingle();
        }

        private void BindFactories()
        {
            Container.BindIFactory<Axle>().FromFactory<AxleFactory>();
            Container.BindIFactory<Ball>().FromFactory<BallFactory>();
            Container.BindIFactory<Fixed>().FromFactory<FixedFactory>();
            Container.BindIFactory<Hinge>().FromFactory<HingeFactory>();
            Container.BindIFactory<Hole>().FromFactory<HoleFactory>();
            Container.BindIFactory<Rail>().FromFactory<RailFactory>();
            Container.BindIFactory<Slider>().FromFactory<SliderFactory>();
            Container.BindIFactory<Stud>().FromFactory<StudFactory>();

            Container.BindIFactory<ColliderBox>().FromFactory<ColliderBoxFactory>();

            // These two factories back the IFactory parameters of ColliderFileReader and
            // ConnectivityFileReader.
            Container.BindIFactory<ColliderFile>().FromFactory<ColliderFileFactory>();
            Container.BindIFactory<ConnectivityFile>().FromFactory<ConnectivityFileFactory>();
        }
    }
}
