// Stand-in for VAudio, vvvv's audio engine pack: only what the PitchTracker (VAudio) node calls.
using System.Collections.Generic;
using NAudio.Wave;
using VVVV.PluginInterfaces.V1;
using VVVV.PluginInterfaces.V2;

namespace VVVV.Audio
{
    /// <summary>
    /// GenericAudioSinkNodeWithOutputs keeps one sink per input slice, made by GetInstance when
    /// first needed and dropped while that slice is null; each Evaluate pulls one 2048-sample block
    /// through every sink's Read, and so its FillBuffer, between SetParameters and SetOutputs.
    /// </summary>
    public class AudioSignal
    {
        public WaveFormat WaveFormat { get; protected set; }

        public void Read(float[] buffer, int offset, int count)
        {
            FillBuffer(buffer, offset, count);
        }

        protected virtual void FillBuffer(float[] buffer, int offset, int count)
        {
        }
    }

    public class SinkSignal<TValue> : AudioSignal
    {
        protected AudioSignal FInput;
        protected AudioSignal FSource;
        private readonly object latestLock = new object();
        private TValue latest;

        public AudioSignal Input
        {
            get { return FInput; }
            set { FInput = FSource = value; }
        }

        protected void SetLatestValue(TValue value)
        {
            lock (latestLock) latest = value;
        }

        public void GetLatestValue(ref TValue value)
        {
            lock (latestLock) value = latest;
        }
    }

    public abstract class GenericAudioSinkNodeWithOutputs<TSignal, TValue> : IPluginEvaluate
        where TSignal : SinkSignal<TValue>
    {
        private const int BlockSize = 2048;

        [Input("Input")]
        protected ISpread<AudioSignal> FInputs;

        private readonly List<TSignal> instances = new List<TSignal>();

        protected abstract TSignal GetInstance(int i);
        protected abstract void SetParameters(int i, TSignal instance);
        protected abstract void SetOutputSliceCount(int sliceCount);
        protected abstract void SetOutputs(int i, TSignal instance);

        public void Evaluate(int SpreadMax)
        {
            SetOutputSliceCount(SpreadMax);
            for (int i = 0; i < SpreadMax; i++)
            {
                if (instances.Count == i) instances.Add(null);
                instances[i] = FInputs[i] == null ? null : instances[i] ?? GetInstance(i);
                if (instances[i] != null)
                {
                    SetParameters(i, instances[i]);
                    // the engine's part: one block of audio a frame through each sink
                    instances[i].Read(new float[BlockSize], 0, BlockSize);
                }
                SetOutputs(i, instances[i]);
            }
        }
    }
}
