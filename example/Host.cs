// Stand-in for the vvvv host: it creates a node of a plug-in, gives each pin a spread, connects a
// WAV file's audio signal to each VAudio input slice, and evaluates the node ten times a second.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using NAudio.Wave;
using VVVV.Audio;
using VVVV.PluginInterfaces.V1;
using VVVV.PluginInterfaces.V2;

public static class Host
{
    /// <summary>
    /// args are the plug-in assembly name, the PluginInfo category, the frame count, then one WAV
    /// path per input slice, with - for an empty slice.
    /// </summary>
    public static void Main(string[] args)
    {
        var node = CreateNode(args[0], args[1]);
        var files = args.Skip(3).ToArray();
        var spreadMax = 1;
        // A node without input pins is evaluated with a single slice; otherwise it gets one slice
        // per file.
        if (Pins(node).Any(pin => pin.IsDefined(typeof(InputAttribute))))
        {
            var input = Pin<AudioSignal>(node, "Input");
            input.SliceCount = spreadMax = files.Length;
            for (int i = 0; i < files.Length; i++)
            {
                input[i] = files[i] == "-" ? null : new WaveFileSignal(files[i]);
            }
        }
        for (int frame = 1; frame <= int.Parse(args[2]); frame++)
        {
            node.Evaluate(spreadMax);
            // Each output pin prints as its name followed by its slices, space-separated, with the
            // pins joined by |.
            var outputs = Pins(node).Where(pin => pin.IsDefined(typeof(OutputAttribute)))
                .Select(pin => PinName(pin) + " " + string.Join(" ", ((IEnumerable)pin.GetValue(node)).Cast<object>()));
            Console.WriteLine("frame " + frame + ": " + string.Join(" | ", outputs));
            Thread.Sleep(100);
        }
    }

    public static IPluginEvaluate CreateNode(string plugin, string category)
    {
        // Single throws unless exactly one type in the assembly has this category.
        var type = Assembly.Load(plugin).GetTypes()
            .Single(t => t.GetCustomAttribute<PluginInfoAttribute>()?.Category == category);
        var node = (IPluginEvaluate)Activator.CreateInstance(type);
        foreach (var pin in Pins(node))
        {
            // Each pin gets an empty Spread of the field's element type, for example
            // Spread<double> for ISpread<double>, so the node finds a zero-slice spread rather
            // than null.
            pin.SetValue(node, Activator.CreateInstance(typeof(Spread<>).MakeGenericType(pin.FieldType.GetGenericArguments())));
        }
        return node;
    }

    public static ISpread<T> Pin<T>(IPluginEvaluate node, string name)
    {
        return (ISpread<T>)Pins(node).Single(pin => PinName(pin) == name).GetValue(node);
    }

    private static IEnumerable<FieldInfo> Pins(IPluginEvaluate node)
    {
        // Protected fields declared in base classes, such as the sink's Input pin, are found too;
        // private fields declared there are not.
        return node.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(pin => PinName(pin) != null);
    }

    private static string PinName(FieldInfo pin)
    {
        // A field with neither attribute gives null and is not a pin; an Input name wins over an
        // Output name.
        return pin.GetCustomAttribute<InputAttribute>()?.Name ?? pin.GetCustomAttribute<OutputAttribute>()?.Name;
    }
}

// The audio signal of a WAV file, as a VAudio file player gives it.
public class WaveFileSignal : AudioSignal
{
    private readonly ISampleProvider samples;

    public WaveFileSignal(string path)
    {
        var reader = new WaveFileReader(path);
        WaveFormat = reader.WaveFormat;
        // Samples are read as floats in the file's own format.
        samples = reader.ToSampleProvider();
    }

    protected override void FillBuffer(float[] buffer, int offset, int count)
    {
        samples.Read(buffer, offset, count);
    }
}
