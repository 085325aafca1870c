/*
 * Records the app's own audio output mixed with the microphone into a 16-bit PCM WAV file.
 * StartRecording starts a microphone clip and reserves a blank header. OnAudioFilterRead runs on
 * the audio thread and appends each block of interleaved output samples. At intervals it also runs
 * an FFT energy check that ramps a per-frame gain track up while output is audible and down while
 * it is quiet. StopRecording aligns the microphone to the output by cross-correlation, adds the
 * microphone in (ducked by that gain track), writes the samples, then fills in the header; all of
 * these share buffers under one lock.
 */
using UnityEngine;
using System;
using System.IO;

public class AudioAdditiveMixRecorder : MonoBehaviour {

	// <recording>
	private const int wavHeaderSize = 44;
	
	/// <summary>
	/// Starting capacity, in floats, of the output buffer; OnAudioFilterRead doubles it when a
	/// block would not fit.
	/// </summary>
	private const int soundBufferIncrement = 1 << 20;
	
	private float[] mainSoundBuffer = null;
	
	/// <summary>
	/// Count of floats written so far, interleaved across channels, so the frame count is this
	/// divided by outputChannels.
	/// </summary>
	private int mainSoundBufferPtr;
	
	private bool isRecording = false;

	private FileStream fileStream;

	/// <summary>
	/// Mono clip from the default microphone, maximumRecordingDuration seconds long at the output
	/// rate; FindDelayOffset and PCMAdditiveMix read it by sample index.
	/// </summary>
	AudioClip micRecordClip;

	// Detect first sound
	private const int soundDetectorLogN = 12;
	private int outputRate = 44100;
	private int outputChannels = 2;
	/// <summary>
	/// Detector window length in frames; it must equal 2 to the power soundDetectorLogN for the FFT
	/// set up in Start.
	/// </summary>
	private int soundDetectorN;
	private int soundDetectorCheckInterval = 128;

	FFT2 soundDetectorFFT = new FFT2();
	double[] soundDetectorHanningWindow;
	double[] soundDetectorRealSamples, soundDetectorImaginarySamples;

	// Main sound volume control
	private const float MAX_ADDITIVE = 1.0f;
	private const float MIN_ADDITIVE = 0.0f;
	private const int volCtrlBufferIncrement = 1 << 19;
	/// <summary>
	/// Running ramp value in 0..1 that carries across callbacks; StartRecording resets it to 0.5.
	/// </summary>
	private float currentMainSoundVolCtrl;
	/// <summary>
	/// One gain value per output frame. Entries past lastSoundBufferVolCtrlPtr stay 0 until a
	/// detector pass fills them, which leaves the microphone at full gain there.
	/// </summary>
	private float[] mainSoundBufferVolCtrl = null;
	/// <summary>
	/// First frame whose gain has not been filled yet; everything before it is final.
	/// </summary>
	private int lastSoundBufferVolCtrlPtr = 0;
	/// <summary>
	/// Frame count received so far, advanced in every callback even when no detector pass runs.
	/// </summary>
	private int soundBufferVolCtrlPtr = 0;
	/// <summary>
	/// Seconds for the ramp to climb from 0 to 1; PCMAdditiveMix also uses it as the lowest
	/// microphone gain.
	/// </summary>
	private const float FADE_DURATION = 0.33f;

	/// <summary>
	/// Length in seconds of the microphone clip, which also bounds how far FindDelayOffset may read
	/// into it.
	/// </summary>
	public int maximumRecordingDuration = 30;
	/// <summary>
	/// Frame index where output sound was first detected, or -1 until then.
	/// </summary>
	private int firstDetectedSoundIndex = -1;

	/// <summary>
	/// Taken by both the audio-thread callback and Start/StopRecording, so buffers and pointers are
	/// not replaced while the other side uses them.
	/// </summary>
	private object mutex = new object();

	void Start () {
		AudioConfiguration config = AudioSettings.GetConfiguration();
		outputRate = config.sampleRate;
		// The speaker mode's numeric value is taken as the channel count (mono 1, stereo 2); wider
		// modes throw below.
		outputChannels = (int) config.speakerMode;
		if (outputChannels > 2) {
			throw new System.NotImplementedException ("Too many channels to record.");
		}
		soundDetectorN = 4096;
		soundDetectorFFT = new FFT2 ();
		soundDetectorFFT.init (soundDetectorLogN);
		// At 44100 Hz stereo this is (int)441 * 2 = 882.
		soundDetectorCheckInterval = (int)(0.01f * outputRate) * outputChannels;
		soundDetectorHanningWindow  = new double[soundDetectorN];
		for (int i = 0; i < soundDetectorN; i++) {
			// Scaled Hann window; at 4096 points the middle value is 4/4096, about 0.00098.
			soundDetectorHanningWindow[i] = 4.0 / soundDetectorN * 0.5f * (1.0 - System.Math.Cos (2 * System.Math.PI * i / soundDetectorN));
		}
		soundDetectorRealSamples = new double[soundDetectorN];
		soundDetectorImaginarySamples = new double[soundDetectorN];

		isRecording = false;
	}

	public void StartRecording (string tempAudioFilename) {
		lock (mutex) {
			firstDetectedSoundIndex = -1;
			currentMainSoundVolCtrl = 0.5f;
			soundBufferVolCtrlPtr = 0;
			mainSoundBuffer = null;
			mainSoundBufferPtr = 0;
			isRecording = true;
			mainSoundBufferVolCtrl = null;
			// Null selects the default microphone; with looping off, capture stops once the clip
			// is full.
			micRecordClip = Microphone.Start (null, false, maximumRecordingDuration, outputRate);

			OpenStream (tempAudioFilename);
			// Reserves the header bytes first so samples start at offset 44; WriteWAVHeader
			// overwrites them at stop.
			FillBlankHeader ();
		}

		print ("rec");
	}

	public void StopRecording () {
		lock (mutex) {
			// Ends capture; the clip keeps what was recorded for the mix below.
			Microphone.End (null);

			PCMAdditiveMix ();
			// Must follow the sample write, because both size fields are taken from the final file
			// length, and must precede CloseStream.
			WriteWAVHeader ();
			
			CloseStream ();

			isRecording = false;

			mainSoundBuffer = null;
			mainSoundBufferPtr = 0;
		}

		print ("rec stop");
	}

	void OnDestroy () {
		// Finishes and closes the file if the object goes away mid-recording.
		if (isRecording) {
			StopRecording ();
		}
	}

	/// <summary>
	/// Maps the mean absolute sample to 0..1 linearly between the two thresholds; with thresholds
	/// 0.1 and 0.3, a mean of 0.2 gives 0.5, and means at or below 0.1 give 0.
	/// </summary>
	private static float DetectHighVolume (float[] samples, float threshold1, float threshold2) {
		float sum = 0.0f;
		for (int i = 0; i < samples.Length; i++) {
			sum += Mathf.Abs (samples[i]);
		}
		float averageVolume = sum / samples.Length;
		
		if (averageVolume > threshold1 && averageVolume < threshold2) {
			return (averageVolume - threshold1) / (threshold2 - threshold1);
		}
		else if (averageVolume > threshold2) {
			return 1.0f;
		}
		else {
			return 0.0f;
		}
	}

	/// <summary>
	/// Estimates the microphone's lag behind the output by cross-correlating channel 0 of the
	/// output with the microphone clip over up to two seconds. It returns the lag in samples, or -1
	/// when no correlation peak clears 0.01.
	/// </summary>
	private int FindDelayOffset () {
		int micSoundIndex = firstDetectedSoundIndex >= 0 ? firstDetectedSoundIndex : 0;
		int findDelayAnalyzeLength = outputRate * 2;
		// Begins analysis 0.2 s (outputRate*2/10 samples) before the first detected sound, clamped
		// to the clip.
		int findDelayAnalyzingStart = System.Math.Max (0, micSoundIndex - findDelayAnalyzeLength / 10);
		findDelayAnalyzingStart = System.Math.Min (findDelayAnalyzingStart, maximumRecordingDuration * outputRate - 1);

		int findDelayAnalyzeLen = findDelayAnalyzeLength;
		if (findDelayAnalyzingStart + findDelayAnalyzeLen > maximumRecordingDuration * outputRate) {
			findDelayAnalyzeLen = maximumRecordingDuration * outputRate - findDelayAnalyzingStart;
		}
		float[] micRecordedSamples = new float[findDelayAnalyzeLen];
		micRecordClip.GetData (micRecordedSamples, findDelayAnalyzingStart);

		int numSamplesUsed = findDelayAnalyzeLength;
		// Limits the analysed length to output frames actually recorded.
		if (findDelayAnalyzingStart + numSamplesUsed > mainSoundBufferPtr / outputChannels) {
			numSamplesUsed = mainSoundBufferPtr / outputChannels - findDelayAnalyzingStart;
		}

		int bufferLength = Mathf.Min (findDelayAnalyzeLen, numSamplesUsed);
		// Rounds down to a power of two for the FFT; 88200 samples gives log2 of about 16.4, so
		// 65536 are used.
		int detectorLogN = Mathf.FloorToInt (Mathf.Log (bufferLength) / Mathf.Log (2.0f));
		bufferLength = (int) Mathf.Pow (2, detectorLogN);

		FFT2 fft = new FFT2 ();
		fft.init ((uint) detectorLogN);

		// FFT of micRecordedSamples and mainSoundBuffer
		double[] detectorMicReal = new double[bufferLength];
		double[] detectorMicImaginary = new double[bufferLength];
		double[] detectorMainReal = new double[bufferLength];
		double[] detectorMainImaginary = new double[bufferLength];
		double[] detectorConvolutionReal = new double[bufferLength];
		double[] detectorConvolutionImaginary = new double[bufferLength];

		for (int i = 0; i < bufferLength; i++) {
			detectorMicReal[i] = micRecordedSamples[i];
			detectorMicImaginary[i] = 0;
		}
		for (int i = 0; i < bufferLength; i++) {
			// Only channel 0 of each interleaved frame is compared with the mono microphone.
			detectorMainReal[i] = mainSoundBuffer[(findDelayAnalyzingStart + i) * outputChannels];
			detectorMainImaginary[i] = 0;
		}

		
		fft.run (detectorMicReal, detectorMicImaginary, false);
		fft.run (detectorMainReal, detectorMainImaginary, false);

		// Reverse the mainSoundBuffer FFT
		for (int i = 0; i < bufferLength; i++) {
			// Negating the imaginary part conjugates the output spectrum, so the product below is
			// a cross-correlation rather than a convolution.
			detectorMainImaginary [i] *= -1;
		}

		// Spectrum multiply and inverse-FFT
		for (int i = 0; i < bufferLength; i++) {
			detectorConvolutionReal [i] = detectorMicReal [i] * detectorMainReal [i] - detectorMicImaginary [i] * detectorMainImaginary [i];
			detectorConvolutionImaginary [i] = detectorMicReal [i] * detectorMainImaginary [i] + detectorMicImaginary [i] * detectorMainReal [i];
		}

		// The inverse transform gives the circular cross-correlation, whose index is the lag.
		fft.run (detectorConvolutionReal, detectorConvolutionImaginary, true);
		
		// Normalize
		double maxPower = 0.0;
		for (int i = 0; i < bufferLength; i++) {
			double power = System.Math.Max (System.Math.Abs (detectorConvolutionReal [i]), System.Math.Abs (detectorConvolutionImaginary [i]));
			if (power > maxPower) {
				maxPower = power;
			}
		}
		// Scales so the largest component becomes 1, making the 0.01 threshold below relative.
		double gain = 1.0 / maxPower;
		// The mirror reads a copy, so the second half takes the first half's original values.
		double[] convolutionImaginary = (double[]) detectorConvolutionImaginary.Clone ();
		for (int i = 0; i < bufferLength; i++) {
			detectorConvolutionReal [i] *= gain;
			detectorConvolutionImaginary [i] = convolutionImaginary [bufferLength - i - 1] * gain;
		}
		
		// Locate the peak, consider as zero if not found (0.01 is the detection threshold, correlation smaller than that consider as confusion)
		double peakPower = 0.01f;
		int peakIndex = -1;
		for (int i = 0; i < bufferLength; i++) {
			if (System.Math.Abs (detectorConvolutionReal [i]) > peakPower) {
				peakPower = System.Math.Abs (detectorConvolutionReal [i]);
				peakIndex = i;
			}
			if (System.Math.Abs (detectorConvolutionImaginary [i]) > peakPower) {
				peakPower = System.Math.Abs (detectorConvolutionImaginary [i]);
				peakIndex = i;
			}
		}

		if (peakIndex >= 0) {
			// Indices past the middle are circular wrap-arounds and are folded back; with 65536
			// points, 65000 becomes 536.
			if (peakIndex > bufferLength / 2) {
				peakIndex = bufferLength - peakIndex;
			}
			return peakIndex;
		}
		else {
			return -1;
		}
	}

	private void PCMAdditiveMix () {
		// Default lag of 70 ms (3087 samples at 44100 Hz) when no correlation peak is found.
		int outputMicDelay = (int) (0.07f * outputRate);

		int determinedDelayOffset = FindDelayOffset ();
		if (determinedDelayOffset >= 0) {
			outputMicDelay = determinedDelayOffset;
		}

		// Outputs are interleaved (2 channels), mic inputs record 1 channel
		int micSize = micRecordClip.samples - outputMicDelay;
		float[] micRecordedSamples = new float[micSize];
		micRecordClip.GetData(micRecordedSamples, outputMicDelay);

		// Turns the mono sample count into an interleaved count to compare with mainSoundBuffer.
		micSize *= outputChannels;

		if (mainSoundBufferPtr < micSize) {
			micSize = mainSoundBufferPtr;
		}

		float sampleMic, sampleSystem;
		int totalMixLen = Mathf.Min(micSize, mainSoundBufferPtr);
		double sampleVolCtrl, micGain;

		if (outputChannels == 2) {
			for (int i = 0; i < totalMixLen; i++) {
				// Each microphone sample is added to both channels of its frame.
				sampleMic = micRecordedSamples[i / 2];
				sampleSystem = mainSoundBuffer[i];

				sampleVolCtrl = mainSoundBufferVolCtrl [i / 2];
				micGain = 1.0f - sampleVolCtrl;
				// Output loudness ducks the microphone, but never below 0.33 gain.
				micGain = System.Math.Max (micGain, FADE_DURATION);

				// Clamped so the sum stays a valid sample before the 16-bit conversion.
				mainSoundBuffer[i] = Mathf.Clamp (sampleSystem + sampleMic * (float) micGain, -1.0f, 1.0f);
			}
		}
		else {
			for (int i = 0; i < totalMixLen; i++) {
				sampleMic = micRecordedSamples[i];
				sampleSystem = mainSoundBuffer[i];

				sampleVolCtrl = mainSoundBufferVolCtrl [i];
				micGain = 1.0f - sampleVolCtrl;
				micGain = System.Math.Max (micGain, FADE_DURATION);

				mainSoundBuffer[i] = Mathf.Clamp (sampleSystem + sampleMic * (float) micGain, -1.0f, 1.0f);
			}
		}

		ConvertAndWrite(mainSoundBuffer, totalMixLen);
	}

	void OpenStream(string name) {
		fileStream = new FileStream (name, FileMode.Create);
	}

	/// <summary>
	/// Unity passes each block of the filtered output here; it is only copied, so what plays is
	/// unchanged.
	/// </summary>
	void OnAudioFilterRead (float[] data, int channels) {
		lock (mutex) {
			if (isRecording) {
				if (mainSoundBuffer == null) {
					mainSoundBuffer = new float[soundBufferIncrement];
					mainSoundBufferPtr = 0;
				}
				// A single doubling is assumed to be enough for one block.
				if ((mainSoundBufferPtr + data.Length) > mainSoundBuffer.Length) {
					float[] newBuffer = new float[mainSoundBuffer.Length * 2];
					System.Array.Copy (mainSoundBuffer, newBuffer, mainSoundBuffer.Length);
					mainSoundBuffer = newBuffer;
				}

				System.Array.Copy (data, 0, mainSoundBuffer, mainSoundBufferPtr, data.Length);
				mainSoundBufferPtr += data.Length;

				// Do the sound buffer divide
				if (mainSoundBufferVolCtrl == null) {
					mainSoundBufferVolCtrl = new float[volCtrlBufferIncrement];
					soundBufferVolCtrlPtr = 0;
					lastSoundBufferVolCtrlPtr = 0;
				}
				if ((soundBufferVolCtrlPtr + data.Length / outputChannels) > mainSoundBufferVolCtrl.Length) {
					float[] newBufferVolCtrl = new float[mainSoundBufferVolCtrl.Length * 2];
					System.Array.Copy (mainSoundBufferVolCtrl, newBufferVolCtrl, mainSoundBufferVolCtrl.Length);
					mainSoundBufferVolCtrl = newBufferVolCtrl;
				}
				
				soundBufferVolCtrlPtr += data.Length / outputChannels;

				// Do the sound detector and volume control
				float deltaEachSample = 1.0f / (outputRate * FADE_DURATION);
				float noSoundDetectedDeltaEachSample = - deltaEachSample * 0.5f;
				// Runs once enough new frames have arrived and a full 4096-frame window of history
				// exists.
				if (soundBufferVolCtrlPtr - lastSoundBufferVolCtrlPtr >= soundDetectorCheckInterval && soundBufferVolCtrlPtr >= soundDetectorN) {
					
					for (int i = 0; i < soundDetectorN; i++) {
						int soundIdx = soundBufferVolCtrlPtr - soundDetectorN + i;
						// Windows the most recent 4096 frames of channel 0.
						soundDetectorRealSamples[i] = soundDetectorHanningWindow[i] * mainSoundBuffer[soundIdx * outputChannels];
						soundDetectorImaginarySamples[i] = 0;
					}

					soundDetectorFFT.run (soundDetectorRealSamples, soundDetectorImaginarySamples, false);

					// Calculate the energy of the lower half of the spectrum
					double energy = 0;
					int halfCheckerN = soundDetectorN / 2;
					for (int i = 0; i < halfCheckerN; i++) {
						energy += soundDetectorRealSamples[i] * soundDetectorRealSamples[i] + soundDetectorImaginarySamples[i] * soundDetectorImaginarySamples[i];
					}

					float deltaSampleForThisSegment;
					// Energy of the lower half of the spectrum above 0.01 counts as sound.
					if (energy > 0.01) {
						if (firstDetectedSoundIndex < 0) {
							// The start of this pending span is recorded, not the window start.
							firstDetectedSoundIndex = lastSoundBufferVolCtrlPtr;
						}
						deltaSampleForThisSegment = deltaEachSample;
					}
					else {
						deltaSampleForThisSegment = noSoundDetectedDeltaEachSample;
					}

					// Fills the pending span sample by sample, so the ramp is continuous across
					// spans.
					for (int i = lastSoundBufferVolCtrlPtr; i < soundBufferVolCtrlPtr; i++) {
						mainSoundBufferVolCtrl[i] = currentMainSoundVolCtrl;
						currentMainSoundVolCtrl = Mathf.Clamp (currentMainSoundVolCtrl + deltaSampleForThisSegment, 0, 1);
					}
					lastSoundBufferVolCtrlPtr = soundBufferVolCtrlPtr;
				}
			}					
		}
	}
	
	/// <summary>
	/// Scales each float by 32767 and stores it as two bytes; 0.5 becomes 16383.
	/// </summary>
	private byte[] ConvertToByteSpace(float[] dataSource, int length) {
		// Each a int16 (short), need 2 Bytes

		byte[] newDataBytes = new byte[length * 2];
		int newDataBytesIdx = 0;

		int rescaleFactor = 32767;
		for (int i = 0; i < length; i++)
		{
			short tempShort = (short) (dataSource[i] * rescaleFactor);
			// BitConverter uses the machine's byte order; WAV expects little-endian.
			byte[] tempData = System.BitConverter.GetBytes(tempShort);
			tempData.CopyTo(newDataBytes, newDataBytesIdx);
			newDataBytesIdx += 2;
		}

		return newDataBytes;
	}

	private void ConvertAndWrite (float[] dataSource, int length)
	{		
		byte[] bytes = ConvertToByteSpace(dataSource, length);
		fileStream.Write(bytes, 0, bytes.Length);
	}

	/// <summary>
	/// Writes 44 zero bytes at the file start as a placeholder header.
	/// </summary>
	private void FillBlankHeader () {
		fileStream.Seek(0, SeekOrigin.Begin);
		byte emptyByte = new byte();
		
		for(int i = 0; i < wavHeaderSize; i++) //preparing the header
		{
			fileStream.WriteByte(emptyByte);
		}
	}

	private void WriteWAVHeader() {
		fileStream.Seek(0, SeekOrigin.Begin);
		
		//Riff Chunk
		byte[] riff = System.Text.Encoding.UTF8.GetBytes("RIFF");
		fileStream.Write(riff, 0, 4);
		
		// RIFF size excludes the first 8 bytes; one second of 44100 Hz stereo gives a 176444-byte
		// file and 176436 here.
		byte[] chunkSize = System.BitConverter.GetBytes(fileStream.Length - 8);
		fileStream.Write(chunkSize, 0, 4);
		
		byte[] wave = System.Text.Encoding.UTF8.GetBytes("WAVE");
		fileStream.Write(wave, 0, 4);
		
		//Fmt Chunk
		byte[] fmt = System.Text.Encoding.UTF8.GetBytes("fmt ");
		fileStream.Write(fmt, 0, 4);
		
		// 16 is the length of the PCM fmt body that follows.
		byte[] subChunk1 = System.BitConverter.GetBytes(16);
		fileStream.Write(subChunk1, 0, 4);

		// Declares 16-bit PCM with the output's channels; byte rate and block align below are
		// derived from that.
		UInt16 numChanenls = (UInt16) outputChannels;
		UInt16 formatTag = 1;
		
		byte[] audioFormat = System.BitConverter.GetBytes(formatTag);
		fileStream.Write (audioFormat, 0, 2);

		byte[] numChannels = System.BitConverter.GetBytes(numChanenls);
		fileStream.Write(numChannels, 0, 2);
		
		byte[] sampleRate = System.BitConverter.GetBytes(outputRate);
		fileStream.Write(sampleRate, 0, 4);
		
		byte[] byteRate = System.BitConverter.GetBytes(outputRate * 2 * numChanenls); //sampleRate * bytesPerSample*number of channels, e.g. 44100*2*2
		fileStream.Write(byteRate, 0, 4);

		UInt16 blockAlignUI16 = (UInt16) (2 * numChanenls); //bytes per sample * channels
		byte[] blockAlign = System.BitConverter.GetBytes(blockAlignUI16);
		fileStream.Write(blockAlign, 0, 2);

		UInt16 bps = 16; //bits per sample
		byte[] bitsPerSample = System.BitConverter.GetBytes(bps);
		fileStream.Write(bitsPerSample, 0, 2);
		
		//Data Chunk
		byte[] datastring = System.Text.Encoding.UTF8.GetBytes("data");
		fileStream.Write(datastring, 0, 4);
		
		// Data size is everything after the header, 176400 in the example above.
		byte[] subChunk2 = System.BitConverter.GetBytes(fileStream.Length - wavHeaderSize);
		fileStream.Write(subChunk2, 0, 4);
	}

	void CloseStream () {
		fileStream.Close ();
	}
}
