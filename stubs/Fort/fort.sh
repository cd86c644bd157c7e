#!/bin/sh
# Stand-in for the fort package tool of the controller languages, which FortProxy runs as
# <program folder>/Compiler/bin/fort.exe (the build copies this script there).
#   fort init [--name=<name>] [--vcs=…] [--no-src] <folder>
#       makes <folder> a package: writes <folder>/Fort.toml (a folder that is a package already
#       is left as it is)
#   fort unstable-set-whitelist <folder>…
#       records the source folders in the Fort.toml of the working folder
# It prints what it did on standard output and its errors on standard error; a failure exits
# with a code other than 0.
command="$1"
[ $# -gt 0 ] && shift
case "$command" in
  init)
    name=package
    folder=.
    for argument in "$@"; do
      case "$argument" in
        --name=*) name="${argument#--name=}" ;;
        --*) ;;
        *) folder="$argument" ;;
      esac
    done
    mkdir -p "$folder" || exit 1
    if [ -f "$folder/Fort.toml" ]; then
      echo "$folder is a package already"
      exit 0
    fi
    printf '[package]\nname = "%s"\nversion = "0.1.0"\n' "$name" > "$folder/Fort.toml" || exit 1
    echo "Created package \`$name\` in $folder"
    ;;
  unstable-set-whitelist)
    if [ ! -f Fort.toml ]; then
      echo "error: $(pwd) holds no Fort.toml" >&2
      exit 1
    fi
    list=""
    for folder in "$@"; do
      list="$list${list:+, }\"$folder\""
    done
    grep -v '^whitelist = ' Fort.toml > Fort.toml.new
    printf 'whitelist = [%s]\n' "$list" >> Fort.toml.new && mv Fort.toml.new Fort.toml || exit 1
    echo "Whitelisted $# source folder(s)"
    ;;
  *)
    echo "error: unknown command '$command'" >&2
    exit 2
    ;;
esac
