/*
 * Stand-in for the device firmware behind FirmwareApi.Log.FirmwareLog. These machines have no such
 * firmware, so this program embeds Mono, registers the six native internal calls of FirmwareLog
 * over an in-memory log, and runs the managed program named on its command line.
 *
 * The log keeps entries up to the buffer size, dropping the oldest first. Every entry added gets the
 * next log index; GetLogs hands back entries from a start index in batches and sets
 * lastReturnedIndex to the index to start the next batch from. Channels are a table of name to level.
 * An entry is recorded only when its level is at least the level set for its channel; a channel with
 * no setting, or set to Undefined (255), records every level, as there is no parent above a channel.
 *
 * usage: firmware <program.exe> [arguments]
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <mono/jit/jit.h>
#include <mono/metadata/assembly.h>
#include <mono/metadata/class.h>
#include <mono/metadata/mono-config.h>
#include <mono/metadata/object.h>

#define MAX_CHANNELS 256

static uint32_t *entries;       /* GC handles of the kept LogEntry objects, oldest first */
static uint32_t kept;           /* number of kept entries */
static uint32_t oldest_index;   /* log index of the oldest kept entry */
static uint16_t buffer_size = 100;

static struct { char *name; uint8_t level; } channels[MAX_CHANNELS];
static int channel_count;

struct class_search { const char *name; MonoClass *found; };

static void search_assembly(void *assembly, void *user_data)
{
    struct class_search *search = user_data;
    if (!search->found)
        search->found = mono_class_from_name(mono_assembly_get_image(assembly), "FirmwareApi.Log", search->name);
}

/* A class of FirmwareApi.Log, from whichever loaded assembly holds it. */
static MonoClass *log_class(const char *name)
{
    struct class_search search = { name, NULL };
    mono_assembly_foreach(search_assembly, &search);
    return search.found;
}

static void drop_oldest(void)
{
    mono_gchandle_free(entries[0]);
    memmove(entries, entries + 1, (kept - 1) * sizeof *entries);
    kept--;
    oldest_index++;
}

/* The position of this channel in the table, or channel_count when it has no setting. */
static int channel_position(const char *name)
{
    int i;

    for (i = 0; i < channel_count && strcmp(channels[i].name, name) != 0; i++)
        ;
    return i;
}

/* The level set for this channel, or Undefined (255) when it has no setting. */
static uint8_t channel_level(MonoString *channel)
{
    char *name = mono_string_to_utf8(channel);
    int i = name ? channel_position(name) : channel_count;

    mono_free(name);
    return i < channel_count ? channels[i].level : 255;
}

static void add_log(MonoObject *entry)
{
    MonoClass *entry_class = log_class("LogEntry");
    MonoString *channel;
    uint8_t level, least;

    mono_field_get_value(entry, mono_class_get_field_from_name(entry_class, "_logChannel"), &channel);
    mono_field_get_value(entry, mono_class_get_field_from_name(entry_class, "_logLevel"), &level);
    least = channel_level(channel);
    if (buffer_size == 0 || (least != 255 && level < least))
        return;
    if (kept == buffer_size)
        drop_oldest();
    entries[kept++] = mono_gchandle_new(entry, 0);
}

static MonoArray *get_logs(uint32_t start_index, uint32_t max_items, uint32_t *last_returned_index)
{
    uint32_t first = start_index > oldest_index ? start_index : oldest_index;
    uint32_t available = first - oldest_index < kept ? kept - (first - oldest_index) : 0;
    uint32_t count = available < max_items ? available : max_items;
    MonoArray *batch = mono_array_new(mono_domain_get(), log_class("LogEntry"), count);

    for (uint32_t i = 0; i < count; i++)
        mono_array_setref(batch, i, mono_gchandle_get_target(entries[first - oldest_index + i]));
    *last_returned_index = first + count;
    return batch;
}

static void set_log_buffer_size(uint16_t size)
{
    while (kept > size)
        drop_oldest();
    entries = realloc(entries, (size ? size : 1) * sizeof *entries);
    buffer_size = size;
}

static uint16_t get_log_buffer_size(void)
{
    return buffer_size;
}

static void set_channel_setting(MonoString *channel, uint8_t level)
{
    char *name = mono_string_to_utf8(channel);
    int i = channel_position(name);

    if (i == channel_count) {
        if (channel_count == MAX_CHANNELS) {
            mono_free(name);
            return;
        }
        channels[channel_count++].name = strdup(name);
    }
    channels[i].level = level;
    mono_free(name);
}

static MonoArray *get_channel_settings(void)
{
    MonoDomain *domain = mono_domain_get();
    MonoClass *channel_class = log_class("Channel");
    MonoClassField *name_field = mono_class_get_field_from_name(channel_class, "Name");
    MonoClassField *level_field = mono_class_get_field_from_name(channel_class, "Level");
    MonoArray *result = mono_array_new(domain, channel_class, channel_count);

    for (int i = 0; i < channel_count; i++) {
        MonoObject *channel = mono_object_new(domain, channel_class);
        mono_runtime_object_init(channel);
        mono_field_set_value(channel, name_field, mono_string_new(domain, channels[i].name));
        mono_field_set_value(channel, level_field, &channels[i].level);
        mono_array_setref(result, i, channel);
    }
    return result;
}

int main(int argc, char *argv[])
{
    if (argc < 2) {
        fprintf(stderr, "usage: firmware <program.exe> [arguments]\n");
        return 2;
    }

    entries = malloc(buffer_size * sizeof *entries);
    mono_config_parse(NULL);
    MonoDomain *domain = mono_jit_init(argv[1]);

    mono_add_internal_call("FirmwareApi.Log.FirmwareLog::AddLog", add_log);
    mono_add_internal_call("FirmwareApi.Log.FirmwareLog::GetLogs", get_logs);
    mono_add_internal_call("FirmwareApi.Log.FirmwareLog::SetLogBufferSize", set_log_buffer_size);
    mono_add_internal_call("FirmwareApi.Log.FirmwareLog::GetLogBufferSize", get_log_buffer_size);
    mono_add_internal_call("FirmwareApi.Log.FirmwareLog::SetChannelSetting", set_channel_setting);
    mono_add_internal_call("FirmwareApi.Log.FirmwareLog::GetChannelSettings", get_channel_settings);

    MonoAssembly *program = mono_domain_assembly_open(domain, argv[1]);
    if (!program) {
        fprintf(stderr, "cannot load %s\n", argv[1]);
        return 1;
    }

    int result = mono_jit_exec(domain, program, argc - 1, argv + 1);
    mono_jit_cleanup(domain);
    return result;
}
