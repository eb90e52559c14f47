// Stand-in for the native SwiftKey SDK library "swiftkey-c" on this machine: the exports that
// 020's Briteza.Prediction.SwiftKey.Native.NativeMethods declares, with its marshalling (UTF-8
// strings, BOOL as int, caller buffers with size queries). Built into libswiftkey-c.so by
// SwiftKeyStandIn.csproj. It predicts from a word list with counts:
// - static model: every file named words.txt under the folder given to ModelSet_fromFile (or that
//   file itself); dynamic model: <folder>/dynamic.txt (or the file) given to ModelSet_dynamicWithFile.
//   A line is "word<TAB>count[<TAB>reading]" or "previous word<TAB>count" ("<s>" = sentence start).
// - predictions: words starting with the current word (or whose reading does), ranked by the
//   counts after the previous word, then by count; learning adds the trained words and pairs.
// - licence: a session is made only for a key registered through SwiftKeyStandIn_registerLicenseKey
//   (called by tests alone); any other key gets a null session, and every call on null handles
//   answers empty/false.
#include <algorithm>
#include <clocale>
#include <cstring>
#include <cwctype>
#include <filesystem>
#include <fstream>
#include <locale.h>
#include <map>
#include <mutex>
#include <set>
#include <sstream>
#include <string>
#include <vector>

#define EXPORT extern "C" __attribute__((visibility("default")))
typedef int BOOL;
namespace fs = std::filesystem;

namespace {

// ---- UTF-8 text ----
locale_t Loc() { static locale_t l = newlocale(LC_CTYPE_MASK, "C.UTF-8", (locale_t)0); return l; }

std::vector<char32_t> Decode(const std::string& s)
{
    std::vector<char32_t> out;
    for (size_t i = 0; i < s.size();)
    {
        unsigned char c = s[i];
        int n = c < 0x80 ? 0 : c < 0xE0 ? 1 : c < 0xF0 ? 2 : 3;
        char32_t cp = n == 0 ? c : c & (0x3F >> n);
        for (int k = 1; k <= n && i + k < s.size(); k++) cp = (cp << 6) | (s[i + k] & 0x3F);
        out.push_back(cp);
        i += n + 1;
    }
    return out;
}

std::string Encode(const std::vector<char32_t>& cps)
{
    std::string s;
    for (char32_t c : cps)
    {
        if (c < 0x80) s += (char)c;
        else if (c < 0x800) { s += (char)(0xC0 | c >> 6); s += (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { s += (char)(0xE0 | c >> 12); s += (char)(0x80 | (c >> 6 & 0x3F)); s += (char)(0x80 | (c & 0x3F)); }
        else { s += (char)(0xF0 | c >> 18); s += (char)(0x80 | (c >> 12 & 0x3F)); s += (char)(0x80 | (c >> 6 & 0x3F)); s += (char)(0x80 | (c & 0x3F)); }
    }
    return s;
}

bool IsSpace(char32_t c) { return Loc() ? iswspace_l(c, Loc()) : (c == ' ' || (c >= 9 && c <= 13) || c == 0x3000); }
bool IsAlnum(char32_t c) { return Loc() ? iswalnum_l(c, Loc()) : (c >= 0x80 || isalnum((int)c)); }
bool IsSentenceEnd(const std::string& t) { return t == "." || t == "!" || t == "?" || t == "\u3002" || t == "\uFF01" || t == "\uFF1F"; }

std::string Case(const std::string& s, int mode) // 1 first letter upper, 2 upper, 3 lower
{
    auto cps = Decode(s);
    for (size_t i = 0; i < cps.size() && (mode != 1 || i == 0); i++)
        if (mode == 3) cps[i] = Loc() ? towlower_l(cps[i], Loc()) : (char32_t)towlower(cps[i]);
        else if (mode == 2 || mode == 1) cps[i] = Loc() ? towupper_l(cps[i], Loc()) : (char32_t)towupper(cps[i]);
    return Encode(cps);
}
std::string Lower(const std::string& s) { return Case(s, 3); }
bool StartsWith(const std::string& s, const std::string& p) { return s.compare(0, p.size(), p) == 0; }
std::string Str(const char* s) { return s ? s : ""; }

// ---- models ----
struct Entry { std::string form; long count = 0; std::string reading; };
struct Model
{
    std::map<std::string, Entry> words;                          // lower-case key
    std::map<std::string, std::map<std::string, long>> pairs;    // previous -> word -> count

    bool Read(const std::string& file)
    {
        std::ifstream in(file);
        if (!in) return false;
        std::string line;
        while (std::getline(in, line))
        {
            if (!line.empty() && line.back() == '\r') line.pop_back();
            std::vector<std::string> f;
            std::stringstream ss(line);
            for (std::string x; std::getline(ss, x, '\t');) f.push_back(x);
            if (f.size() < 2 || f[0].empty()) continue;
            long n = atol(f[1].c_str());
            auto sp = f[0].find(' ');
            if (sp != std::string::npos) { pairs[Lower(f[0].substr(0, sp))][Lower(f[0].substr(sp + 1))] += n; continue; }
            Entry& e = words[Lower(f[0])];
            if (e.form.empty()) e.form = f[0];
            e.count += n;
            if (f.size() > 2) e.reading = f[2];
        }
        return true;
    }

    bool Write(const std::string& file) const
    {
        std::ofstream out(file, std::ios::trunc);
        for (auto& w : words) out << w.second.form << '\t' << w.second.count << '\n';
        for (auto& p : pairs)
            for (auto& w : p.second) out << p.first << ' ' << w.first << '\t' << w.second << '\n';
        return (bool)out;
    }
};

struct Session;
struct Part { Session* s; };   // trainer, tokenizer, predictor, ... handles point into their session
struct Session
{
    std::mutex m;
    Model fixed, learnt;
    std::string learntFile;
    bool stochastic = false;
    std::map<std::string, float> parameters;                      // kept; no parameter changes this stand-in
    std::set<std::string> attached = { ".", ",", "!", "?", ";", ":" };  // punctuation that sticks to the word before
    std::vector<std::pair<std::string, std::string>> charMap;     // input mapper, longest key first
    Part trainer{this}, tokenizer{this}, predictor{this}, punctuator{this}, segmenter{this}, mapper{this};

    bool Known(const std::string& key) const { return fixed.words.count(key) || learnt.words.count(key); }
};
Session* Of(void* part) { return part ? ((Part*)part)->s : nullptr; }

struct ModelSet { std::string path; bool dynamic; };
struct Sequence { std::vector<std::string> tokens; };
struct ContextCurrentWord { std::vector<std::string> context; std::string current; bool atStart; };
struct Filter { int total, caps, verbatim, mode, correction, search; };
struct Prediction { std::string text; int size; };
struct TagSelector { bool allModels; };

std::mutex keysLock;
std::set<std::string> keys;

// Words, and each punctuation mark as a token of its own; with stochastic tokenization, runs of
// CJK text are cut into the longest known words.
std::vector<std::string> Tokenize(Session* s, const std::string& text)
{
    std::vector<std::string> out;
    std::vector<char32_t> word;
    auto flush = [&]() {
        if (word.empty()) return;
        bool cjk = s->stochastic && std::any_of(word.begin(), word.end(), [](char32_t c) { return c >= 0x2E80; });
        for (size_t i = 0; i < word.size();)
        {
            size_t len = word.size() - i;
            if (cjk)
                while (len > 1 && !s->Known(Lower(Encode({word.begin() + i, word.begin() + i + len})))) len--;
            out.push_back(Encode({word.begin() + i, word.begin() + i + len}));
            i += len;
        }
        word.clear();
    };
    for (char32_t c : Decode(text))
    {
        if (IsAlnum(c) || (c == '\'' && !word.empty())) { word.push_back(c); continue; }
        flush();
        if (!IsSpace(c)) out.push_back(Encode({c}));
    }
    flush();
    return out;
}

// The key of the last word before the current one, past marks other than sentence ends; "<s>" at
// a sentence start.
std::string Previous(const std::vector<std::string>& context, bool atStart)
{
    for (auto t = context.rbegin(); t != context.rend(); ++t)
        if (IsSentenceEnd(*t)) return "<s>";
        else if (IsAlnum(Decode(*t)[0])) return Lower(*t);
    return atStart ? "<s>" : "";
}

std::vector<Prediction>* Predict(Session* s, const std::string& previous, const std::string& current, const Filter* f)
{
    auto list = new std::vector<Prediction>();
    if (!s || !f) return list;
    std::lock_guard<std::mutex> g(s->m);
    std::string typed = Lower(current), mapped;
    for (size_t i = 0; i < typed.size();)   // romaji and the like to the model's readings
    {
        auto hit = std::find_if(s->charMap.begin(), s->charMap.end(), [&](auto& kv) { return typed.compare(i, kv.first.size(), kv.first) == 0; });
        if (hit == s->charMap.end()) { mapped += typed[i++]; continue; }
        mapped += hit->second;
        i += hit->first.size();
    }
    struct Candidate { std::string form; long after, count; };
    std::map<std::string, Candidate> found;
    for (const Model* m : { &s->fixed, &s->learnt })
        for (auto& w : m->words)
            if (StartsWith(w.first, typed) || (!w.second.reading.empty() && (StartsWith(w.second.reading, typed) || StartsWith(w.second.reading, mapped))))
            {
                Candidate& c = found[w.first];
                if (c.form.empty()) c.form = w.second.form;
                c.count += w.second.count;
            }
    for (const Model* m : { &s->fixed, &s->learnt })
    {
        auto after = m->pairs.find(previous);
        if (after == m->pairs.end()) continue;
        for (auto& c : found)
            if (after->second.count(c.first)) c.second.after += after->second.at(c.first);
    }
    std::vector<Candidate> ranked;
    for (auto& c : found) ranked.push_back(c.second);
    std::stable_sort(ranked.begin(), ranked.end(), [](const Candidate& a, const Candidate& b) {
        return a.after != b.after ? a.after > b.after : a.count > b.count; });
    if (f->verbatim && !typed.empty() && !found.count(typed)) ranked.insert(ranked.begin(), Candidate{current, 0, 0});
    for (auto& c : ranked)
    {
        if ((int)list->size() >= f->total) break;
        list->push_back(Prediction{f->caps ? Case(c.form, f->caps) : c.form, 1});
    }
    return list;
}

void Train(Session* s, const Sequence* seq)
{
    if (!s || !seq) return;
    std::lock_guard<std::mutex> g(s->m);
    std::string previous = "<s>";
    for (auto& t : seq->tokens)
    {
        if (!IsAlnum(Decode(t)[0])) { if (IsSentenceEnd(t)) previous = "<s>"; continue; }
        std::string key = Lower(t);
        Entry& e = s->learnt.words[key];
        if (e.form.empty()) e.form = s->fixed.words.count(key) ? s->fixed.words[key].form : previous == "<s>" ? key : t;
        e.count++;
        s->learnt.pairs[previous][key]++;
        previous = key;
    }
}

// Pairs of JSON strings "key": "value" anywhere in the file (flat or nested objects).
bool ReadCharMap(Session* s, const std::string& file)
{
    std::ifstream in(file);
    std::string text((std::istreambuf_iterator<char>(in)), std::istreambuf_iterator<char>());
    std::vector<std::string> strings;
    std::vector<bool> keyed;   // string followed by ':'
    for (size_t i = 0; i < text.size(); i++)
    {
        if (text[i] != '"') continue;
        std::string v;
        for (i++; i < text.size() && text[i] != '"'; i++)
        {
            if (text[i] != '\\' || i + 1 >= text.size()) { v += text[i]; continue; }
            char e = text[++i];
            if (e == 'u' && i + 4 < text.size()) { v += Encode({(char32_t)std::stoul(text.substr(i + 1, 4), nullptr, 16)}); i += 4; }
            else v += e == 'n' ? '\n' : e == 't' ? '\t' : e;
        }
        size_t j = text.find_first_not_of(" \t\r\n", i + 1);
        strings.push_back(v);
        keyed.push_back(j != std::string::npos && text[j] == ':');
    }
    size_t before = s->charMap.size();
    for (size_t i = 0; i + 1 < strings.size(); i++)
        if (keyed[i] && !keyed[i + 1] && !strings[i].empty()) s->charMap.push_back({Lower(strings[i]), strings[i + 1]}), i++;
    std::stable_sort(s->charMap.begin(), s->charMap.end(), [](auto& a, auto& b) { return a.first.size() > b.first.size(); });
    return s->charMap.size() > before;
}

} // namespace

// ---- licence (the registration is this stand-in's own; only tests call it) ----
EXPORT void SwiftKeyStandIn_registerLicenseKey(const char* key)
{
    std::lock_guard<std::mutex> g(keysLock);
    keys.insert(Str(key));
}

EXPORT void* SwiftKeySDK_createSession(const char* license)
{
    std::lock_guard<std::mutex> g(keysLock);
    return license && keys.count(license) ? new Session() : nullptr;
}

// Every object is released through its own handle, so there is nothing left to release here.
EXPORT void SwiftKeySDK_dispose() {}

// ---- model sets and session ----
EXPORT void* ModelSet_fromFile(const char* path) { return new ModelSet{Str(path), false}; }

EXPORT void* ModelSet_dynamicWithFile(const char* path, int ngramOrder, char** tags, int nTags, int modelType)
{
    // Order, tags and model type are taken as given: this stand-in keeps word pairs in one model.
    std::string p = Str(path);
    return new ModelSet{fs::is_directory(p) ? (fs::path(p) / "dynamic.txt").string() : p, true};
}

EXPORT void ModelSet_dispose(void* d) { delete (ModelSet*)d; }
EXPORT void Session_dispose(void* s) { delete (Session*)s; }

EXPORT BOOL Session_load(void* session, void* description)
{
    auto s = (Session*)session;
    auto d = (ModelSet*)description;
    if (!s || !d) return 0;
    std::lock_guard<std::mutex> g(s->m);
    if (d->dynamic)
    {
        s->learntFile = d->path;
        s->learnt.Read(d->path);   // a missing file is a new, empty model
        return 1;
    }
    std::error_code ec;
    if (!fs::is_directory(d->path, ec)) return s->fixed.Read(d->path);
    bool any = false;
    for (auto& f : fs::recursive_directory_iterator(d->path, ec))
        if (f.is_regular_file() && f.path().filename() == "words.txt") any |= s->fixed.Read(f.path().string());
    return any;
}

EXPORT void Session_enableStochasticTokenization(void* s, BOOL enable) { if (s) ((Session*)s)->stochastic = enable != 0; }

EXPORT void Session_setFloatParameter(void* session, const char* target, const char* property, float value)
{
    auto s = (Session*)session;
    if (!s) return;
    std::lock_guard<std::mutex> g(s->m);
    s->parameters[Str(target) + "/" + Str(property)] = value;
}

EXPORT void* Session_getTrainer(void* s) { return s ? &((Session*)s)->trainer : nullptr; }
EXPORT void* Session_getTokenizer(void* s) { return s ? &((Session*)s)->tokenizer : nullptr; }
EXPORT void* Session_getPredictor(void* s) { return s ? &((Session*)s)->predictor : nullptr; }
EXPORT void* Session_getPunctuator(void* s) { return s ? &((Session*)s)->punctuator : nullptr; }
EXPORT void* Session_getSentenceSegmenter(void* s) { return s ? &((Session*)s)->segmenter : nullptr; }

// ---- training ----
EXPORT void* TagSelector_allModels() { return new TagSelector{true}; }
EXPORT void TagSelector_dispose(void* t) { delete (TagSelector*)t; }
EXPORT void Trainer_addSequence(void* trainer, void* sequence) { Train(Of(trainer), (Sequence*)sequence); }
// The dynamic model is the only one that learns, so the selector (all models) changes nothing.
EXPORT void Trainer_addSequence2(void* trainer, void* sequence, void* selector) { Train(Of(trainer), (Sequence*)sequence); }

EXPORT BOOL Trainer_write(void* trainer)
{
    Session* s = Of(trainer);
    if (!s) return 0;
    std::lock_guard<std::mutex> g(s->m);
    return !s->learntFile.empty() && s->learnt.Write(s->learntFile);
}

// ---- tokenizer ----
EXPORT void* Tokenizer_split(void* tokenizer, const char* value)
{
    Session* s = Of(tokenizer);
    if (!s) return nullptr;
    std::lock_guard<std::mutex> g(s->m);
    return new Sequence{Tokenize(s, Str(value))};
}

EXPORT void* Tokenizer_splitContextCurrentWord(void* tokenizer, const char* value, int contextSize, BOOL atStartOfMessage)
{
    Session* s = Of(tokenizer);
    if (!s) return nullptr;
    std::lock_guard<std::mutex> g(s->m);
    std::string text = Str(value);
    auto tokens = Tokenize(s, text);
    auto cps = Decode(text);
    auto c = new ContextCurrentWord{{}, "", atStartOfMessage != 0};
    // The current word is the word the text ends in; after a space or a mark it is empty.
    if (!cps.empty() && (IsAlnum(cps.back()) || cps.back() == '\'') && !tokens.empty())
    {
        c->current = tokens.back();
        tokens.pop_back();
    }
    size_t from = tokens.size() > (size_t)std::max(contextSize, 0) ? tokens.size() - contextSize : 0;
    c->context.assign(tokens.begin() + from, tokens.end());
    return c;
}

EXPORT void Sequence_dispose(void* s) { delete (Sequence*)s; }
EXPORT void ContextCurrentWord_dispose(void* c) { delete (ContextCurrentWord*)c; }

// ---- prediction ----
EXPORT void* ResultsFilter_create(int nTotal, int capitalizationHint, int verbatimMode, int predictionMode, int correctionMode, int searchType)
{
    return new Filter{nTotal, capitalizationHint, verbatimMode, predictionMode, correctionMode, searchType};
}
EXPORT void ResultsFilter_dispose(void* f) { delete (Filter*)f; }

EXPORT void* Predictor_getPredictions(void* predictor, void* context, void* filter)
{
    auto c = (ContextCurrentWord*)context;
    if (!c) return new std::vector<Prediction>();
    return Predict(Of(predictor), Previous(c->context, c->atStart), c->current, (Filter*)filter);
}

EXPORT void* Predictor_getPredictions2(void* predictor, void* sequence, const char* context, void* filter)
{
    auto q = (Sequence*)sequence;
    if (!q) return new std::vector<Prediction>();
    return Predict(Of(predictor), Previous(q->tokens, true), Str(context), (Filter*)filter);
}

EXPORT void* Predictor_getInputMapper(void* predictor) { Session* s = Of(predictor); return s ? &s->mapper : nullptr; }

EXPORT int PredictionList_getCount(void* list) { return list ? (int)((std::vector<Prediction>*)list)->size() : 0; }

EXPORT void* PredictionList_getPrediction(void* list, int idx)
{
    auto l = (std::vector<Prediction>*)list;
    return l && idx >= 0 && idx < (int)l->size() ? &(*l)[idx] : nullptr;
}

EXPORT void PredictionList_dispose(void* list) { delete (std::vector<Prediction>*)list; }

// The number of words in the prediction.
EXPORT int Prediction_getSize(void* p) { return p ? ((Prediction*)p)->size : 0; }

// A null buffer only sets the UTF-8 byte count (no terminator); otherwise up to *size bytes are copied.
EXPORT void Prediction_getPrediction(void* prediction, char* buffer, int* size)
{
    auto p = (Prediction*)prediction;
    int length = p ? (int)p->text.size() : 0;
    if (buffer && p) memcpy(buffer, p->text.data(), std::min(length, *size));
    *size = buffer ? std::min(length, *size) : length;
}

// ---- punctuation and sentences ----
// Actions for putting the prediction after existing + added: a mark that sticks to the word before
// takes back the spaces before it; a word takes back the partly typed word it completes.
EXPORT int Punctuator_getPunctuatorActions(void* punctuator, const char* existing, const char* added, const char* prediction, int* actions, int* count)
{
    enum { Backspace, InsSpace, InsLangSpecificSpace, InsPrediction, InsFocus, DumbMode };
    Session* s = Of(punctuator);
    auto text = Decode(Str(existing) + Str(added));
    std::string predicted = Str(prediction);
    std::vector<int> out;
    if (s && !predicted.empty())
    {
        bool mark;
        { std::lock_guard<std::mutex> g(s->m); mark = s->attached.count(Encode({Decode(predicted)[0]})) > 0; }
        size_t n = text.size();
        auto back = [&](bool (*test)(char32_t)) { while (n > 0 && test(text[n - 1])) { out.push_back(Backspace); n--; } };
        if (mark) back(IsSpace);
        else if (n > 0 && IsAlnum(text[n - 1])) back(IsAlnum);
        else if (n > 0 && !IsSpace(text[n - 1])) out.push_back(InsSpace);
        out.push_back(InsPrediction);
        out.push_back(InsSpace);
    }
    out.resize(std::min<size_t>(out.size(), 32));
    std::copy(out.begin(), out.end(), actions);
    *count = (int)out.size();
    return *count;
}

// A rules file here lists, one a line, the marks that stick to the word before them.
EXPORT int Punctuator_addPunctuationRules(void* punctuator, const char* fileName)
{
    Session* s = Of(punctuator);
    std::ifstream in(Str(fileName));
    if (!s || !in) return 0;
    std::lock_guard<std::mutex> g(s->m);
    for (std::string line; std::getline(in, line);)
        if (!line.empty() && line[0] != '#') s->attached.insert(Encode({Decode(line)[0]}));
    return 1;
}

EXPORT int SentenceSegmenter_isSentenceInitial(void* segmenter, void* sequence)
{
    auto q = (Sequence*)sequence;
    if (!Of(segmenter) || !q) return 0;
    return q->tokens.empty() || IsSentenceEnd(q->tokens.back());
}

EXPORT BOOL InputMapper_addCharacterMapFromFile(void* mapper, const char* filePath)
{
    Session* s = Of(mapper);
    if (!s) return 0;
    std::lock_guard<std::mutex> g(s->m);
    return ReadCharMap(s, Str(filePath));
}
