// Tokenizer.h: the program's fixed input, a short C++ header to tokenize.
#ifndef TOKENIZER_H
#define TOKENIZER_H
#include <string>

/* Reads a file and hands out its tokens one at a time. */
class Toker
{
public:
  bool attach(const std::string& name);
  std::string getTok();
  char quote = '"';
  const char* text = "a \"quoted\" string";
};
#endif
