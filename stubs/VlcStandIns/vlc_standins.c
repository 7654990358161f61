/* Stand-ins for two VLC modules that exist only on Windows, for machines without a capture device
 * or a sound card:
 * - "dshow", the DirectShow capture source (dshow://): captures silence (16-bit stereo PCM at
 *   48 kHz, in real time) from whatever device it is given (:dshow-adev), so that a recording made
 *   through it writes a real, silent file;
 * - "mmdevice", the Windows audio output, which takes Windows endpoint ids as output devices: it
 *   accepts any device id and discards the samples it is given, while the clock paces playback.
 * Built with gcc as libvlc_standins_plugin.so; VLC finds it through VLC_PLUGIN_PATH. */
#ifdef HAVE_CONFIG_H
# include "config.h"
#endif
#define MODULE_NAME vlc_standins
#define MODULE_STRING "vlc_standins"
#define VLC_MODULE_COPYRIGHT "stand-in"
#define VLC_MODULE_LICENSE "LGPL 2.1 or later"

#include <string.h>
#include <vlc_common.h>
#include <vlc_plugin.h>
#include <vlc_demux.h>
#include <vlc_aout.h>

#define RATE 48000
#define CHANNELS 2
#define FRAMES_PER_BLOCK (RATE / 50) /* 20 ms */

static int Open(vlc_object_t *);
static void Close(vlc_object_t *);
static int OpenOutput(vlc_object_t *);

vlc_module_begin()
    set_shortname("dshow")
    set_description("Silent capture standing in for DirectShow")
    set_category(CAT_INPUT)
    set_subcategory(SUBCAT_INPUT_ACCESS)
    add_string("dshow-vdev", NULL, "Video device", NULL, true)
    add_string("dshow-adev", NULL, "Audio device", NULL, true)
    set_capability("access_demux", 0)
    add_shortcut("dshow")
    set_callbacks(Open, Close)
    add_submodule()
    set_shortname("mmdevice")
    set_description("Windows audio output stand-in that discards samples")
    set_category(CAT_AUDIO)
    set_subcategory(SUBCAT_AUDIO_AOUT)
    /* Above ALSA and PulseAudio, which fail without a sound card or a sound server. */
    set_capability("audio output", 200)
    add_shortcut("mmdevice")
    set_callbacks(OpenOutput, NULL)
vlc_module_end()

struct demux_sys_t
{
    es_out_id_t *es;
    mtime_t start;
    mtime_t next;
};

static int Demux(demux_t *demux)
{
    demux_sys_t *sys = demux->p_sys;

    mwait(sys->next);
    block_t *block = block_Alloc(FRAMES_PER_BLOCK * CHANNELS * 2);
    if (block == NULL)
        return VLC_DEMUXER_EOF;
    memset(block->p_buffer, 0, block->i_buffer);
    block->i_nb_samples = FRAMES_PER_BLOCK;
    block->i_pts = block->i_dts = VLC_TS_0 + sys->next - sys->start;
    block->i_length = CLOCK_FREQ * FRAMES_PER_BLOCK / RATE;

    es_out_SetPCR(demux->out, block->i_pts);
    es_out_Send(demux->out, sys->es, block);
    sys->next += block->i_length;
    return VLC_DEMUXER_SUCCESS;
}

static int Control(demux_t *demux, int query, va_list args)
{
    demux_sys_t *sys = demux->p_sys;

    switch (query)
    {
        case DEMUX_CAN_PAUSE:
        case DEMUX_CAN_SEEK:
        case DEMUX_CAN_CONTROL_PACE:
            *va_arg(args, bool *) = false;
            return VLC_SUCCESS;
        case DEMUX_GET_PTS_DELAY:
            *va_arg(args, int64_t *) = 0;
            return VLC_SUCCESS;
        case DEMUX_GET_TIME:
            *va_arg(args, int64_t *) = sys->next - sys->start;
            return VLC_SUCCESS;
        default:
            return VLC_EGENERIC;
    }
}

static int Open(vlc_object_t *obj)
{
    demux_t *demux = (demux_t *)obj;
    demux_sys_t *sys = malloc(sizeof(*sys));
    if (sys == NULL)
        return VLC_ENOMEM;

    char *device = var_InheritString(obj, "dshow-adev");
    msg_Dbg(obj, "capturing silence for audio device '%s'", device ? device : "");
    free(device);

    es_format_t fmt;
    es_format_Init(&fmt, AUDIO_ES, VLC_CODEC_S16L);
    fmt.audio.i_rate = RATE;
    fmt.audio.i_channels = CHANNELS;
    fmt.audio.i_physical_channels = AOUT_CHANS_STEREO;
    fmt.audio.i_bitspersample = 16;
    fmt.audio.i_blockalign = CHANNELS * 2;
    fmt.i_bitrate = RATE * CHANNELS * 16;
    sys->es = es_out_Add(demux->out, &fmt);
    sys->start = sys->next = mdate();

    demux->p_sys = sys;
    demux->pf_demux = Demux;
    demux->pf_control = Control;
    return VLC_SUCCESS;
}

static void Close(vlc_object_t *obj)
{
    demux_t *demux = (demux_t *)obj;
    free(demux->p_sys);
}

static int StartOutput(audio_output_t *aout, audio_sample_format_t *restrict fmt)
{
    (void)aout;
    fmt->i_format = VLC_CODEC_FL32;
    return VLC_SUCCESS;
}

static void PlayOutput(audio_output_t *aout, block_t *block)
{
    (void)aout;
    block_Release(block);
}

static void FlushOutput(audio_output_t *aout, bool wait)
{
    (void)aout;
    (void)wait;
}

static int SelectDevice(audio_output_t *aout, const char *id)
{
    aout_DeviceReport(aout, id);
    return 0;
}

static int OpenOutput(vlc_object_t *obj)
{
    audio_output_t *aout = (audio_output_t *)obj;

    aout->start = StartOutput;
    aout->stop = NULL;
    aout->time_get = NULL;
    aout->play = PlayOutput;
    aout->pause = NULL;
    aout->flush = FlushOutput;
    aout->volume_set = NULL;
    aout->mute_set = NULL;
    aout->device_select = SelectDevice;
    return VLC_SUCCESS;
}
